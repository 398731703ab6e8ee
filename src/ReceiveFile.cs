/*
 * Represents one incoming file. It registers itself with the transfer manager and builds the
 * protocol lines that answer a file offer, either a NEW connection request or a refusal. It opens
 * a ReceiveFileNetwork to either the direct endpoint or the FR endpoint. It then turns the
 * network's event strings into status changes and chat-window notifications.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net;
using ZaldeNex.Entity;

namespace ZaldeNex {
	public class ReceiveFile : TransferFile {

		public static ReceiveFile CURRENT_FILE;

		public ReceiveFile(string filename, Friend friend) {
			// Incoming names carry spaces as %20; GetNACKCommand re-encodes them the same way.
			this.filename = filename.Replace("%20", " ");
			this.friend = friend;
            SetStatus(FileStatus.RECEIVE_USER_NOT_SELECT);
			MakeNode();
			FileTransferManager.Instance.AddReceiveFile(this);
			CURRENT_FILE = this;
		}

		//CTOC {trid} {friend id} N {length}
		//REQC NEW {ip}:5004 {cookie}
		//cookie_up:cookie_count
		public string GetNEWCommand(int trid) {
			string host = Dns.GetHostName();
			IPHostEntry ip = Dns.GetHostEntry(host);
			IPAddress[] addressList = ip.AddressList;

			StringBuilder sb = new StringBuilder();
			sb.Append("REQC NEW ");
			sb.Append(addressList[0].ToString() + ":5004 ");

			// The cookie is "{uid}:{n}", with the shared REQC_NUMBER post-incremented so
			// successive requests get distinct numbers; it is stored through SetDPCookie for the
			// later ATHC line.
			string dpcookie = User.LoginUser.uid + ":" + MainForm.main.REQC_NUMBER++;
			SetDPCookie(dpcookie);
			sb.Append(dpcookie);
			string body = sb.ToString();

			sb = new StringBuilder();
			sb.Append("CTOC ");
			sb.Append(trid + " ");
			sb.Append(friend.id + " ");
			sb.Append("N ");
			// The length field counts the UTF-8 bytes of the body, not its characters, so
			// non-ASCII text makes it larger than body.Length.
			sb.Append(Encoding.UTF8.GetBytes(body).Length);
			sb.Append("\r\n");
			sb.Append(body);

			return sb.ToString();
		}

		//FILE NACK%091%09
		public string GetNACKCommand() {
			StringBuilder sb = new StringBuilder();
			sb.Append("WHSP 0 ");
			sb.Append(friend.id + " ");
			sb.Append("FILE NACK%091%09");
			sb.Append(GetFilename().Replace(" ", "%20") + "|");
			sb.Append(GetFileSize()+"|");
			sb.Append(GetSSCookie());
			sb.Append("\r\n");
			return sb.ToString();
		}

		public void StartReceiveRES() {
			StartReceive(ip, port);
			network.Send(GetATHCCommand(false));
		}

		public void StartReceiveFR() {
			StartReceive(frIP, frPort);
			//패킷 혼선을 방지하기 위한 약간의 딜레이
			System.Threading.Thread.Sleep(200);
			network.Send("FRIN 0 " + friend.id + " " + GetFRCookie() + "\r\n");
		}

		private void StartReceive(string ip, int port) {
			// Any previous connection is disposed before a new one replaces it.
			if (network != null) network.Dispose();
			network = new ReceiveFileNetwork(this, ip, port);
			network.Start();
		}

		public void NetworkEvent(object obj1, object obj2, object obj3) {
			string type = (string)obj1;

			if (type == "REQUEST") {
				if (friend.chatForm != null)
					friend.chatForm.NetworkEvent("RECEIVE", "REQUEST", this);
			} else if (type == "START") {
                SetStatus(FileStatus.RECEIVE_RECEIVING);
				if(friend.chatForm != null)
					friend.chatForm.NetworkEvent("RECEIVE", "START", this);
			} else if (type == "END") {
                SetStatus(FileStatus.RECEIVE_SUCCESS);
				if(friend.chatForm != null)
					friend.chatForm.NetworkEvent("RECEIVE", "END", this);
			} else if (type == "CANCEL") {
                SetStatus(FileStatus.RECEIVE_FRIEND_CANCEL);
				if (friend.chatForm != null)
					friend.chatForm.NetworkEvent("RECEIVE", "CANCEL", this);
			} else if(type == "FAIL") {
				SetStatus(FileStatus.RECEIVE_FAIL);
				// A failure also tells the server to cancel the transfer before the chat window is
				// notified.
				MainForm.main.network.SendFileTransferCancel(this);
				if(friend.chatForm != null)
					friend.chatForm.NetworkEvent("RECEIVE", "FAIL", this);
			}

			// Every event type is forwarded to the transfer form when reporting is on, including
			// ones with no branch above, such as the "ING" progress events.
			if (bReportForm) {
				MainForm.main.fileTransferForm.SetValue(this, type);
			}
		}
	}
}
