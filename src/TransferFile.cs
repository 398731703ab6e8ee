/*
 * Holds the state shared by both transfer directions: file name and size, three cookies, the
 * direct and FR endpoints, the current network object, the status and the tree node. Subclasses
 * fill these from protocol messages through the setters, then use GetATHCCommand to open a
 * connection. SetStatus also plays the completion sound for the statuses it lists.
 */
using System;
using System.Text;
using System.Windows.Forms;
using ZaldeNex.Entity;

namespace ZaldeNex {
    public class TransferFile{

        protected string filename;
        protected long filesize;
        protected string sscookie;
        protected string dpcookie;
        public Friend friend;
        public FileTransferNetwork network;
        protected string ip;
        protected int port;
        protected string frIP;
        protected int frPort;
        protected string frcookie;
        protected FileStatus status;
        protected bool isSend;
        protected TreeNode node;
        /// <summary>
        /// When true, the subclasses forward every network event to the transfer form.
        /// </summary>
        public bool bReportForm = false;

        /// <summary>
        /// Needs friend and filename set first; both constructors assign them before calling this.
        /// </summary>
        protected void MakeNode() {
            node = new TreeNode();
            node.Text = friend.id + " " + GetOnlyFilename();
        }

        public string GetFilename() {
            return filename;
        }

        public void SetFilename(string filename) {
            this.filename = filename;
        }

        public long GetFileSize() {
            return filesize;
        }

        public void SetFileSize(long filesize) {
            this.filesize = filesize;
        }

        /// <summary>
        /// Created lazily once and then reused, as "{r1}:{uid}:{r2}" with r1 in 0..999 and r2
        /// redrawn until it falls in 100..999; r1 57 and r2 342 give "57:{uid}:342".
        /// </summary>
        public string GetSSCookie() {
            if (sscookie == null) {
                Random r = new Random();
                StringBuilder sb = new StringBuilder();
                sb.Append(r.Next(1000) + ":" + User.LoginUser.uid + ":");

                int rint = 0;
                do {
                    rint = r.Next(1000);
                } while (rint < 100);

                sb.Append(rint);
                sscookie = sb.ToString();
            }
            return sscookie;
        }

        public void SetSSCookie(string cookie) {
            // Trimmed so a value cut from a protocol line carries no surrounding whitespace or CR.
            sscookie = cookie.Trim();
        }

        public string GetDPCookie() {
            return dpcookie;
        }


        public void SetDPCookie(string cookie) {
            dpcookie = cookie.Trim();
        }

        public void SetNetworkNull() {
            network = null;
        }

        /// <summary>
        /// Expects "host:port", so "x:5004" gives ip "x" and port 5004. Input without a colon, or
        /// with a non-numeric port, throws.
        /// </summary>
        public void SetIPInfo(string info) {
            string[] args = info.Split(':');
            ip = args[0];
            port = int.Parse(args[1]);
        }

        public void SetFRIPInfo(string info) {
            string[] args = info.Split(':');
            frIP = args[0];
            frPort = int.Parse(args[1]);
        }

        public void SetFRCookie(string cookie) {
            frcookie = cookie.Trim();
        }

        public string GetFRCookie() {
            return frcookie;
        }

        /// <summary>
        /// Produces "ATHC 0 {user id} {friend id} {dpcookie} [{frcookie}] 6004 0" plus CRLF; the FR
        /// cookie appears only when bFR is true.
        /// </summary>
        protected string GetATHCCommand(bool bFR) {
            StringBuilder sb = new StringBuilder();
            sb.Append("ATHC ");
            sb.Append("0 ");
            sb.Append(User.LoginUser.id + " ");
            sb.Append(friend.id + " ");
            sb.Append(dpcookie + " ");
            if (bFR) sb.Append(frcookie + " ");
            sb.Append("6004 0"); //포트 바뀜
            sb.Append("\r\n");
            return sb.ToString();
        }

        //이름 얻어오는 방법 다름
        public string GetOnlyFilename() {
            // FileInfo.Name strips any directory, so both a full send path and a bare received
            // name give just the file name.
            System.IO.FileInfo file = new System.IO.FileInfo(this.filename);
            return file.Name;
        }

        public void SetStatus(FileStatus status) {
            this.status = status;

            // Six statuses play no sound: the two NOT_SELECT ones and the four USER_REJECT and
            // USER_CANCEL ones. As a result, the constructors' initial statuses play nothing.
            if (status == FileStatus.SEND_FRIEND_REJECT ||
                status == FileStatus.SEND_SENDING ||
                status == FileStatus.SEND_FRIEND_CANCEL ||
                status == FileStatus.SEND_SUCCESS ||
                status == FileStatus.SEND_FAIL ||
                status == FileStatus.RECEIVE_RECEIVING ||
                status == FileStatus.RECEIVE_FRIEND_REJECT ||
                status == FileStatus.RECEIVE_FRIEND_CANCEL ||
                status == FileStatus.RECEIVE_SUCCESS ||
                status == FileStatus.RECEIVE_FAIL) {
                    MainForm.main.soundHandle.SoundPlayTransComp();

            }
        }

        public FileStatus GetStatus() {
            return status;
        }

        public TreeNode GetNode() {
            return node;
        }

        public string GetFRIPInfo() {
            return frIP + ":" + frPort;
        }
    }

    public enum FileStatus {
        SEND_FRIEND_NOT_SELECT, SEND_FRIEND_REJECT,
        SEND_SENDING, SEND_FRIEND_CANCEL, SEND_USER_REJECT,
        SEND_USER_CANCEL, SEND_SUCCESS, SEND_FAIL,
        RECEIVE_USER_NOT_SELECT, RECEIVE_USER_REJECT,
        RECEIVE_RECEIVING, RECEIVE_USER_CANCEL, RECEIVE_FRIEND_REJECT,
        RECEIVE_FRIEND_CANCEL, RECEIVE_SUCCESS, RECEIVE_FAIL
    }
}
