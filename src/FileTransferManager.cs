/*
 * Keeps the process-wide lists of outgoing and incoming transfers and mirrors each one into the
 * transfer form's tree. The constructor publishes itself through the static Instance, which the
 * SendFile and ReceiveFile constructors call, so it must run before any transfer is created.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZaldeNex {
	public class FileTransferManager {

		private MainForm main;

		public List<TransferFile> sendFileList;
		public List<TransferFile> receiveFileList;

		/// <summary>
		/// 파일 전송의 유일한 객체이기 때문에 singleton으로
		/// 구현한다.
		/// </summary>
		public static FileTransferManager Instance;

		public FileTransferManager(MainForm main) {
			this.main = main;
			sendFileList = new List<TransferFile>();
			receiveFileList = new List<TransferFile>();
			Instance = this;
		}

		public void AddSendFile(SendFile file) {
			sendFileList.Add(file);
			main.fileTransferForm.sendNode.Nodes.Add(file.GetNode());
			main.fileTransferForm.sendNode.Expand();
		}

		public void RemoveSendFile(SendFile file) {
			sendFileList.Remove(file);
		}

		public void AddReceiveFile(ReceiveFile file) {
			// Marshalled onto the form's thread with BeginInvoke, so the list add and node insert
			// happen later, after this call has returned.
			main.BeginInvoke(new EventHandler(delegate(object sender, EventArgs ea) {
				receiveFileList.Add(file);
				main.fileTransferForm.receiveNode.Nodes.Add(file.GetNode());
				main.fileTransferForm.receiveNode.Expand();
			}));
		}

		public void RemoveReceiveFile(ReceiveFile file) {
			receiveFileList.Remove(file);
		}

		/// <summary>
		/// Searches the send list first, then the receive list; the first match wins and null means
		/// none. GetSSCookie creates a cookie for any file lacking one, so a lookup can assign
		/// cookies.
		/// </summary>
		public TransferFile GetFileBySSCookie(string sscookie) {
			foreach(TransferFile file in sendFileList) {
				if(file.GetSSCookie() == sscookie) {
					return file;
				}
			}
			foreach(TransferFile file in receiveFileList) {
				if(file.GetSSCookie() == sscookie) {
					return file;
				}
			}
			return null;
		}

	}
}
