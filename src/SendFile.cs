/*
 * Represents one outgoing file. It registers with the transfer manager and builds the WHSP line
 * that offers the file to a friend. It opens a SendFileNetwork to the direct endpoint or the FR
 * endpoint with a matching ATHC line. It then maps network event strings to status changes and
 * chat-window calls.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using ZaldeNex.Entity;

namespace ZaldeNex {
	public class SendFile : TransferFile, NetworkListener {

		public static SendFile CURRENT_FILE;

		public SendFile(string filename, Friend friend) {
			this.filename = filename;
			this.friend = friend;
			SetStatus(FileStatus.SEND_FRIEND_NOT_SELECT);
			MakeNode();
			FileTransferManager.Instance.AddSendFile(this);
			CURRENT_FILE = this;
		}

		//FILE REQUEST%09{filecount}%09{name}|{size}|{cookie}
		public string GetRequestCommand(int trid) {
			FileInfo file = new FileInfo(filename);
			// The size is read from disk only while unset, so a size set earlier is kept, though
			// the command below always sends the current disk length.
			if (filesize == 0) filesize = file.Length;
			StringBuilder sb = new StringBuilder();

			sb.Append("WHSP ");
			sb.Append(trid + " ");
			sb.Append(friend.id + " ");
			sb.Append("FILE REQUEST%091%09");
			sb.Append(file.Name.Replace(" ", "%20"));
			sb.Append("|" + file.Length + "|");
			sb.Append(GetSSCookie());
			sb.Append("\r\n");

			return sb.ToString();
		}

		public void StartSendNEW() {
			StartSend(ip, port);
			network.Send(GetATHCCommand(false));
		}

		public void StartSendFR() {
			StartSend(frIP, frPort);
			// The FR path includes the FR cookie in ATHC; the NEW path omits it.
			network.Send(GetATHCCommand(true));
		}

		private void StartSend(string ip, int port) {
			if (network != null) network.Dispose();
			network = new SendFileNetwork(this, ip, port);
			network.Start();
		}

		#region NetworkListener 멤버

		public void NetworkEvent(object obj1, object obj2, object obj3) {
			string type = (string)obj1;

			if (type == "WHSP") {
				if (friend.chatForm != null) 
					friend.chatForm.NetworkEvent("SEND", "WHSP", null);

			} else if (type == "NACK") {
				SetStatus(FileStatus.SEND_FRIEND_REJECT);
				if (friend.chatForm != null)
					friend.chatForm.NetworkEvent("SEND", "NACK", this);

			} else if (type == "START") {
				// START and END leave the status unchanged here and only notify the chat window.
				if (friend.chatForm != null)
					friend.chatForm.NetworkEvent("SEND", "START", this);

			} else if (type == "END") {
				if (friend.chatForm != null)
					friend.chatForm.NetworkEvent("SEND", "END", this);

			} else if (type == "CANCEL") {
				SetStatus(FileStatus.SEND_FRIEND_CANCEL);
				if (friend.chatForm != null)
					friend.chatForm.NetworkEvent("SEND", "CANCEL", this);

			} else if(type == "FAIL") {
				SetStatus(FileStatus.SEND_FAIL);
				// On failure the server is also told to cancel the transfer.
				MainForm.main.network.SendFileTransferCancel(this);
				if (friend.chatForm != null)
					friend.chatForm.NetworkEvent("SEND", "FAIL", this);
			}

			if (bReportForm) {
				MainForm.main.fileTransferForm.SetValue(this, type);
			}
		}

		#endregion
	}
}
