/*
 * A form that sends a short text message through an SMS web service, using the logged-in user's
 * ticket. The free-message button calls GetCookie, which stores two session cookies in
 * cookieString and the free-message count in remainCount; sending is refused until that has run.
 * Sending posts the message, follows the link in the reply to re-read the free count, and turns
 * SendSMS's result of 0 to 2 into a message box. Content is kept under 80 bytes in the system
 * default encoding. Preview rewraps it at 16 bytes per line, and the soft input panel is enabled
 * while a text box has focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using Microsoft.WindowsCE.Forms;
using ZaldeNex.Entity;


namespace ZaldeNex
{
	/// <summary>
	/// Closing hides the form instead of disposing it, so a single instance keeps remainCount and
	/// cookieString from one opening to the next.
	/// </summary>
	public class SMSSendForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Soft input panel. It is created in InitializeComponentManually, not by the designer.
        /// </summary>
        private InputPanel inputPanel1;

        #region Windows Form Designer generated code
        /// <summary>
        /// Diposes the resources that the application is using.
        /// </summary>
        /// <param name="disposing">
        /// true : If the managed resources should be disposed. 
        /// false : if only unmanaged resources
        /// should be disposed.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

		/// <summary>
		/// Designer layout. The free-message button and the input panel are added afterwards by
		/// InitializeComponentManually, which depends on panel1 existing.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.sendMenu = new System.Windows.Forms.MenuItem();
            this.closeMenu = new System.Windows.Forms.MenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.progressPanel = new System.Windows.Forms.Panel();
            this.progressLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.fromTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.toTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.byteLabel = new System.Windows.Forms.Label();
            this.previewCheckBox = new System.Windows.Forms.CheckBox();
            this.remainLabel = new System.Windows.Forms.Label();
            this.previewTextBox = new System.Windows.Forms.TextBox();
            this.contentTextBox = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            this.progressPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.sendMenu);
            this.mainMenu1.MenuItems.Add(this.closeMenu);
            // 
            // sendMenu
            // 
            this.sendMenu.Text = "보내기";
            this.sendMenu.Click += new System.EventHandler(this.sendMenu_Click);
            // 
            // closeMenu
            // 
            this.closeMenu.Text = "닫기";
            this.closeMenu.Click += new System.EventHandler(this.closeMenu_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.progressPanel);
            this.panel1.Controls.Add(this.fromTextBox);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.toTextBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.byteLabel);
            this.panel1.Controls.Add(this.previewCheckBox);
            this.panel1.Controls.Add(this.remainLabel);
            this.panel1.Controls.Add(this.previewTextBox);
            this.panel1.Controls.Add(this.contentTextBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(176, 180);
            // 
            // progressPanel
            // 
            this.progressPanel.Controls.Add(this.progressLabel);
            this.progressPanel.Controls.Add(this.progressBar);
            this.progressPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressPanel.Location = new System.Drawing.Point(0, 145);
            this.progressPanel.Name = "progressPanel";
            this.progressPanel.Size = new System.Drawing.Size(176, 35);
            this.progressPanel.Visible = false;
            // 
            // progressLabel
            // 
            this.progressLabel.BackColor = System.Drawing.Color.Transparent;
            this.progressLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.progressLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.progressLabel.Location = new System.Drawing.Point(0, 0);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new System.Drawing.Size(176, 16);
            this.progressLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar.Location = new System.Drawing.Point(0, 19);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(176, 16);
            // 
            // fromTextBox
            // 
            this.fromTextBox.Location = new System.Drawing.Point(152, 16);
            this.fromTextBox.Name = "fromTextBox";
            this.fromTextBox.Size = new System.Drawing.Size(80, 22);
            this.fromTextBox.TabIndex = 2;
            this.fromTextBox.Text = "textBox3";
            this.fromTextBox.LostFocus += new System.EventHandler(this.TextBox_LostFocus);
            this.fromTextBox.GotFocus += new System.EventHandler(this.TextBox_GotFocus);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(122, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 17);
            this.label2.Text = "발신";
            // 
            // toTextBox
            // 
            this.toTextBox.Location = new System.Drawing.Point(36, 16);
            this.toTextBox.Name = "toTextBox";
            this.toTextBox.Size = new System.Drawing.Size(80, 22);
            this.toTextBox.TabIndex = 1;
            this.toTextBox.Text = "01012345678";
            this.toTextBox.LostFocus += new System.EventHandler(this.TextBox_LostFocus);
            this.toTextBox.GotFocus += new System.EventHandler(this.TextBox_GotFocus);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 17);
            this.label1.Text = "수신";
            // 
            // byteLabel
            // 
            this.byteLabel.Location = new System.Drawing.Point(148, 110);
            this.byteLabel.Name = "byteLabel";
            this.byteLabel.Size = new System.Drawing.Size(74, 15);
            this.byteLabel.Text = "( 0 / 80 )";
            this.byteLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // previewCheckBox
            // 
            this.previewCheckBox.Location = new System.Drawing.Point(148, 131);
            this.previewCheckBox.Name = "previewCheckBox";
            this.previewCheckBox.Size = new System.Drawing.Size(86, 21);
            this.previewCheckBox.TabIndex = 3;
            this.previewCheckBox.Text = "미리보기";
            this.previewCheckBox.CheckStateChanged += new System.EventHandler(this.previewCheckBox_CheckStateChanged);
            // 
            // remainLabel
            // 
            this.remainLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.remainLabel.Location = new System.Drawing.Point(148, 225);
            this.remainLabel.Name = "remainLabel";
            this.remainLabel.Size = new System.Drawing.Size(79, 19);
            this.remainLabel.Text = "50건";
            this.remainLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // previewTextBox
            // 
            this.previewTextBox.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.previewTextBox.Location = new System.Drawing.Point(13, 131);
            this.previewTextBox.Multiline = true;
            this.previewTextBox.Name = "previewTextBox";
            this.previewTextBox.ReadOnly = true;
            this.previewTextBox.Size = new System.Drawing.Size(120, 115);
            this.previewTextBox.TabIndex = 6;
            this.previewTextBox.Text = "가나다라마바사아자차카파하1234567890ABCDEFGHIJKLMNOPQRSTUVWXTZ!@#$%^&*()12345678";
            // 
            // contentTextBox
            // 
            this.contentTextBox.Location = new System.Drawing.Point(13, 55);
            this.contentTextBox.MaxLength = 80;
            this.contentTextBox.Multiline = true;
            this.contentTextBox.Name = "contentTextBox";
            this.contentTextBox.Size = new System.Drawing.Size(219, 50);
            this.contentTextBox.TabIndex = 0;
            this.contentTextBox.Text = "가나다라마바사아자차카파하1234567890ABCDEFGHIJKLMNOPQRSTUVWXTZ!@#$%^&*()12345678";
            this.contentTextBox.LostFocus += new System.EventHandler(this.TextBox_LostFocus);
            this.contentTextBox.GotFocus += new System.EventHandler(this.TextBox_GotFocus);
            this.contentTextBox.TextChanged += new System.EventHandler(this.contentTextBox_TextChanged);
            // 
            // SMSSendForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.panel1);
            this.Menu = this.mainMenu1;
            this.Name = "SMSSendForm";
            this.Text = "ZaldeNex";
            this.Activated += new System.EventHandler(this.SMSSendForm_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.SMSSendForm_Closing);
            this.panel1.ResumeLayout(false);
            this.progressPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
        #endregion

        private MainForm main;
        private Friend friend;
        private System.Windows.Forms.TextBox contentTextBox;
        private System.Windows.Forms.MenuItem sendMenu;
        private System.Windows.Forms.MenuItem closeMenu;
        private System.Windows.Forms.TextBox previewTextBox;
        private System.Windows.Forms.CheckBox previewCheckBox;
        private System.Windows.Forms.Label remainLabel;
        private System.Windows.Forms.Label byteLabel;
        private System.Windows.Forms.TextBox fromTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox toTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel progressPanel;
        private System.Windows.Forms.ProgressBar progressBar;
        private Label progressLabel;
        /// <summary>
        /// Created and wired in InitializeComponentManually.
        /// </summary>
        private Button freeCntButton;
        private Panel panel1;
        /// <summary>
        /// -1 means the count has not been fetched yet. GetCookie sets it from the service, and
        /// SendSMS decrements it once a send reply contains the confirmation link.
        /// </summary>
        public int remainCount = -1;
        /// <summary>
        /// The two cookies captured by GetCookie, joined as "A=1;  B=2;". It is sent as the Cookie
        /// header on the later requests.
        /// </summary>
        private string cookieString;
        /// <summary>
        /// Raw body of the last send reply, shown together with the failure message when the result
        /// is 0.
        /// </summary>
        private string error;

		/// <summary>
		/// Setting Checked to true after both initialisers raises CheckStateChanged, which runs
		/// Preview on the designer's sample text.
		/// </summary>
		public SMSSendForm(MainForm main)
		{

            this.main = main;
            
            //
            // Required for Windows Form Designer support
            //
			InitializeComponent();
            InitializeComponentManually();

            previewCheckBox.Checked = true;
		}

        #region Method

        /// <summary>
        /// Resets the form for a new message. The recipient comes from friend and is left blank
        /// when friend is null, and the sender comes from the logged-in user. The quota label shows
        /// the last known count, or a not-yet-checked text while remainCount is -1.
        /// </summary>
        public void SetFriend(Friend friend)
        {
            this.friend = friend;
            if (friend == null)
            {
                toTextBox.Text = "";
            }
            else
            {
                toTextBox.Text = friend.phone;
            }

            fromTextBox.Text = User.LoginUser.phone;
            contentTextBox.Text = "";

            // Cleared here because the TextChanged fired by the line above calls Preview, and
            // Preview returns without touching the box when the text is empty.
            previewTextBox.Text = "";

            if (remainCount == -1)
            {
                remainLabel.Text = "미확인";
            }
            else
            {
                remainLabel.Text = remainCount + " 건";
            }
        }

        /// <summary>
        /// Percent-encodes every byte of msg in the system default encoding as uppercase hex,
        /// including letters and digits. For example, with an ASCII-compatible code page, "A1"
        /// becomes "%41%31". An empty msg returns "".
        /// </summary>
        public string URLEncodeString(string msg)
        {
            Encoder EUCKRencode =  Encoding.Default.GetEncoder();
            string ret ="";
            char [] chars = msg.ToCharArray();

            int count = EUCKRencode.GetByteCount(chars,0,chars.Length,false);
            byte [] bytes = new byte[count];
            EUCKRencode.GetBytes(chars,0,chars.Length,bytes,0,true);

            for(int i=0;i<bytes.Length;i++)
            {
                ret = ret + "%" + (bytes[i]).ToString("X2");
            }

            return ret;
        }
        /// <summary>
        /// Returns how far the send got. It returns 0 when the reply has no window.open link or the
        /// first request fails. It returns 1 once the link is found and remainCount is decremented;
        /// an error after that point still returns 1. It returns 2 only when the follow-up page's
        /// free count equals the decremented remainCount. For example, with remainCount 5 the count
        /// drops to 4, and a page showing 4 gives 2.
        /// </summary>
        private int SendSMS(string to, string from, string msg)
        {
            //1.send
            //2.해당 sms에 대한 확인
            //3.sms 수효 확인
            string url = "";
            System.Net.HttpWebRequest req = null;
            System.Net.HttpWebResponse resp = null;
            System.IO.Stream stream = null;
            System.IO.MemoryStream mStream = null;
            byte[] buffer = new byte[4096];
            System.Net.WebHeaderCollection hc;
            int nRead = 0;
            int nTotalRead = 0;
            System.Text.StringBuilder sb=null;

            // Counts the completed stages and is returned as the result.
            int returnValue = 0;

            try
            {

                sb = new System.Text.StringBuilder();
                // The message fields go in the query string. The to and from values are added as
                // they are, msg goes through URLEncodeString, and freeAmount carries the current
                // remainCount.
                sb.Append("http://sms.nate.com/servlets/NateonSparrow?");
                sb.Append("receivenum=" + to);
                sb.Append("&receivename=%20");
                sb.Append("&v_message=" + URLEncodeString(msg));
                sb.Append("&sendnum=" + from);
                sb.Append("&rsvdate=000000000000&display=MMS");
                sb.Append("&freeAmount=" + remainCount);
                sb.Append("&notFree=false");
                url = sb.ToString();

                // The POST body is a fixed form string; the message itself travels in the URL.
                sb = new System.Text.StringBuilder();
                sb.Append("mgs=&isFirst=first");
                byte[] data = System.Text.UTF8Encoding.UTF8.GetBytes(sb.ToString());

                req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
                req.Method = "POST";
                req.Accept = "*/*";
                req.Referer = "http://sms.nate.com/nateon2007/sms.jsp";

                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = data.Length;

                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; InfoPath.2; .NET CLR 2.0.50727)";

                hc = req.Headers;
                hc.Add("Accept-Language: ko,en;q=0.5");
                hc.Add("Accept-Encoding: gzip, deflate");
                hc.Add("Cache-Control: no-cache");
                // cookieString is filled by GetCookie; sending before a quota check would send an
                // empty cookie, which sendMenu_Click prevents through the remainCount == -1 check.
                hc.Add("Cookie: " + cookieString);

                //cookieString 이라는 global 변수가 앞에서 설정 되어진다.

                System.IO.Stream wStream = req.GetRequestStream();
                wStream.Write(data, 0, data.Length);
                wStream.Close();


                resp = (System.Net.HttpWebResponse)req.GetResponse();

                stream = resp.GetResponseStream();

                nRead = 0;
                nTotalRead = 0;
                mStream = new System.IO.MemoryStream();
                // Buffers the whole body before decoding it as UTF-8.
                while ((nRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    mStream.Write(buffer, 0, nRead);
                    nTotalRead += nRead;
                }
                buffer = mStream.ToArray();

                String temp = System.Text.UTF8Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                error = temp;
                string end_url =null;
                // The path to follow is the text between the first two single quotes after
                // window.open(. Without that marker the send counts as failed and 0 is returned.
                int pos = temp.IndexOf("window.open(");
                if (pos == -1)
                {
                    return returnValue;
                }
                int pos1 = temp.IndexOf("'", pos);
                int pos2 = temp.IndexOf("'", pos1+1);
                end_url = temp.Substring(pos1+1, pos2 - pos1 - 1);

                mStream.Close();
                resp.Close();


                // From this point the message counts as sent, so the result is at least 1 even if
                // the check below fails.
                returnValue++;

                // The local count drops by one before the server confirms it, and the check below
                // compares against this decremented value.
                remainCount--;


                //무료문자 수효 체크
                url = "http://sms.nate.com" + end_url;
                // Fetches the confirmation page with the same cookies. Its path from the first
                // reply is relative to the service host.
                req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
                req.Method = "GET";
                req.Accept = "*/*";
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; InfoPath.2; .NET CLR 2.0.50727)";

                hc = req.Headers;

                hc.Add("Accept-Language: ko,en;q=0.5");
                hc.Add("Accept-Encoding: gzip, deflate");
                hc.Add("Cookie: " + cookieString);
                
                resp = (System.Net.HttpWebResponse)req.GetResponse();

                stream = resp.GetResponseStream();

                nRead = 0;
                nTotalRead = 0;
                mStream = new System.IO.MemoryStream();

                while ((nRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    mStream.Write(buffer, 0, nRead);
                    nTotalRead += nRead;
                }

                buffer = mStream.ToArray();
                temp = System.Text.UTF8Encoding.UTF8.GetString(buffer, 0, buffer.Length);
 
                int freeCount = 0;
                // The free count is the text between the '>' and the next '<' of the first PopOrn
                // span; for example, "<span class=\"PopOrn\">4</span>" gives 4. A missing span
                // returns 1. A non-numeric value throws, and the catch also returns 1.
                pos = temp.IndexOf("<span class=\"PopOrn\"");
                if (pos == -1)
                {
                    return returnValue;
                }
                pos1 = temp.IndexOf(">", pos);
                pos2 = temp.IndexOf("<", pos1+1);
                string count = temp.Substring(pos1 + 1, pos2 - pos1-1);
                freeCount = System.Int32.Parse(count);

                // The result is 2 only when the server's count matches the locally decremented
                // one; a mismatch leaves it at 1.
                if (remainCount == freeCount)
                {
                    returnValue++;
                }
                else
                {
                    return returnValue;
                }

                return returnValue;
                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return returnValue;
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                if (mStream != null)
                {
                    mStream.Close();
                }
                if (resp != null)
                {
                    resp.Close();
                }
            }
        }
        /// <summary>
        /// Makes two requests. The first is a GET with the user's ticket and id, whose Set-Cookie
        /// headers fill cookieString. The second is a POST carrying those cookies, whose reply
        /// holds the free count. Returns false when the first reply sets no cookie, or when any
        /// step throws, after showing the exception message. Returns true once remainCount is set.
        /// </summary>
        private bool GetCookie()
        {
            string url = "";
            System.Net.HttpWebRequest req = null;
            System.Net.HttpWebResponse resp = null;
            System.IO.Stream stream = null;
            System.IO.MemoryStream mStream = null;
            byte[] buffer = new byte[4096];
            System.Net.WebHeaderCollection hc;
            int nRead = 0;
            int nTotalRead = 0;
            System.Text.StringBuilder sb = null;


            try
            {
                url = "http://sms.nate.com/nateon30/nateonsms.jsp?TICKET=" + User.LoginUser.ticket
                    + "&ID=" + User.LoginUser.id + "&mobile=";

                req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
                req.Method = "GET";
                req.Accept = "*/*";
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; InfoPath.2; .NET CLR 2.0.50727)";

                hc = req.Headers;

                hc.Add("Accept-Language: ko,en;q=0.5");
                hc.Add("Accept-Encoding: gzip, deflate");

                resp = (System.Net.HttpWebResponse)req.GetResponse();

                hc = resp.Headers;

                string[] ss = hc.GetValues("Set-Cookie");
                if (ss == null)
                {
                    return false;
                }

                sb = new System.Text.StringBuilder();
                // Only the first two Set-Cookie values are used, each cut just after its first ';'
                // so that attributes such as path are dropped. For example, "A=1; path=/" and
                // "B=2; path=/" give "A=1;  B=2;". A value with no ';' contributes an empty
                // string.
                sb.Append(ss[0].Substring(0, ss[0].IndexOf(';') + 1));
                sb.Append("  ");
                sb.Append(ss[1].Substring(0, ss[1].IndexOf(';') + 1));

                cookieString = sb.ToString();

                stream = resp.GetResponseStream();

                nRead = 0;
                nTotalRead = 0;
                mStream = new System.IO.MemoryStream();

                // This body is read and then discarded; only the response headers are used.
                while ((nRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    mStream.Write(buffer, 0, nRead);
                    nTotalRead += nRead;
                }

                buffer = mStream.ToArray();
                mStream.Close();
                resp.Close();

                url = "http://sms.nate.com/nateon2007/sms.jsp";
                sb = new System.Text.StringBuilder();
                sb.Append("mobile=");
                sb.Append("&ticket=" + User.LoginUser.ticket);
                byte[] data = System.Text.Encoding.UTF8.GetBytes(sb.ToString());

                req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
                req.Method = "POST";
                req.Accept = "*/*";
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; InfoPath.2; .NET CLR 2.0.50727)";
                req.Referer = "http://sms.nate.com/nateon2007/index.jsp";

                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = data.Length;

                hc = req.Headers;
                hc.Add("Accept-Language: ko,en;q=0.5");
                hc.Add("Accept-Encoding: gzip, deflate");
                hc.Add("Cache-Control: no-cache");

                hc.Add("Cookie: "+cookieString);

                System.IO.Stream wStream = req.GetRequestStream();
                wStream.Write(data, 0, data.Length);
                wStream.Close();


                resp = (System.Net.HttpWebResponse)req.GetResponse();

                stream = resp.GetResponseStream();

                nRead = 0;
                nTotalRead = 0;
                mStream = new System.IO.MemoryStream();
                while ((nRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    mStream.Write(buffer, 0, nRead);
                    nTotalRead += nRead;
                }
                buffer = mStream.ToArray();
                
                String temp = System.Text.UTF8Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                // The count is the first double-quoted text after "var freeAmount"; for example,
                // var freeAmount = "7" gives 7. Without that marker remainCount becomes 0, which
                // freeCntButton_Click reports as no free messages. A non-numeric value throws and
                // makes GetCookie return false.
                int pos = temp.IndexOf("var freeAmount");
                if (pos == -1)
                {
                    remainCount = 0;
                }
                else
                {
                    int pos1 = temp.IndexOf("\"", pos);
                    int pos2 = temp.IndexOf("\"", pos1 + 1);
                    string freeCount = temp.Substring(pos1 + 1, pos2 - pos1 - 1);
                    remainCount = System.Int32.Parse(freeCount);
                }

                mStream.Close();
                resp.Close();

                return true;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                if (mStream != null)
                {
                    mStream.Close();
                }
                if (resp != null)
                {
                    resp.Close();
                }
            }
        }

        /// <summary>
        /// Rewraps the trimmed content so that no line exceeds 16 bytes in the default encoding,
        /// inserting \r\n before any character that would overflow. Existing \r and \n characters
        /// are copied and reset the count. For example, with a code page where a character takes
        /// two bytes, eight such characters fill a line and the ninth starts the next. Empty
        /// content returns early and leaves the preview unchanged.
        /// </summary>
        private void Preview()
        {
            string src = contentTextBox.Text.Trim();
            if (src == "")
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            int count = 0;
            for (int i = 0; i < src.Length; i++)
            {
                char c = src[i];
                int size = System.Text.Encoding.Default.GetByteCount(new char[1] { c });
                if (c == '\r' || c == '\n')
                {
                    sb.Append(c);
                    count = 0;
                    continue;
                }
                if (size + count > 16)
                {
                    sb.Append("\r\n");
                    count = 0;
                }
                sb.Append(c);
                count += size;
            }

            previewTextBox.Text = sb.ToString();

        }

        #endregion

        #region Event Handler
        /// <summary>
        /// Keeps the trimmed content under 80 bytes in the default encoding. When it is over, the
        /// loop searches from the full length downward for the longest prefix under 80 bytes and
        /// assigns it. That assignment fires this handler again, which updates the label and
        /// preview, and it also removes leading and trailing spaces. For example, 81 one-byte
        /// characters are cut to 79.
        /// </summary>
        private void contentTextBox_TextChanged(object sender, System.EventArgs e)
        {
            string src = contentTextBox.Text.Trim();
            byte[] data = System.Text.Encoding.Default.GetBytes(src);
            if (data.Length > 80)
            {                
                char[] c = src.ToCharArray();
                for (int i = c.Length; i > 0; i--)
                {                    
                    int size = System.Text.Encoding.Default.GetByteCount(c, 0, i);
                    if (size < 80)
                    {                        
                        contentTextBox.Text = new string(c, 0, i);
                        return;
                    }
                }
            }
            // Shows the byte count of the trimmed text, not its character count.
            byteLabel.Text = "( " + data.Length + " / 80 )";


            if (previewCheckBox.Checked)
            {
                Preview();
            }
            
        }
        /// <summary>
        /// Before calling SendSMS, requires a fetched, non-zero free count, a recipient of at least
        /// 10 characters, and non-empty content. Content over 80 bytes is cut to its first 80 bytes
        /// in the default encoding.
        /// </summary>
        private void sendMenu_Click(object sender, System.EventArgs e)
        {
            if (remainCount == -1)
            {
                MessageBox.Show("먼저 무료문자를 확인하세요.");
                return;
            }

            if (remainCount == 0 )
            {
                MessageBox.Show("무료문자가 없습니다.");
                return;
            }

            string to = toTextBox.Text.Trim();
            if (to.Length < 10)
            {
                MessageBox.Show("수신번호가 잘못되었습니다.");
                return;
            }
            string from = fromTextBox.Text.Trim();
            string msg = contentTextBox.Text.Trim();
            if (msg == "")
            {
                MessageBox.Show("내용이 없습니다.");
                return;
            }

            byte[] data = System.Text.Encoding.Default.GetBytes(msg);
            if (data.Length > 80)
            {
                msg = System.Text.Encoding.Default.GetString(data, 0, 80);
            }

            // The bar jumps from 0 to 99 before the blocking SendSMS call, because nothing updates
            // it while the requests run. The value 100 then hides the panel.
            UpdateProgress("데이터 전송중", 0);

            UpdateProgress("데이터 전송중", 99);

            int result = SendSMS(to, from, msg);

            UpdateProgress("데이터 전송중", 100);



            string str = "";
            // Results 0, 1 and 2 mean failed (with the raw reply from error appended), sent but
            // unconfirmed, and confirmed.
            if (result == 0)
            {
                str = "SMS를 전송에 실패하였습니다.\r\n" + error;
            }
            else if (result == 1)
            {
                str = "SMS를 전송을 하였으나, 확인은 하지 못하였습니다.";
            }
            else if (result == 2)
            {
                str = "SMS를 전송하였습니다.";
            }
            // Updated even on failure. After a result of 1 or more, remainCount already includes
            // the decrement.
            remainLabel.Text = remainCount + " 건";

            MessageBox.Show(str);
        }
        private void closeMenu_Click(object sender, System.EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// The main form is hidden while this form is active and shown again on Closing, so each
        /// open should end in Close. Closing only hides this form, which MainForm shows again on
        /// the next 문자보내기, unless Exit has already disposed the main form.
        /// </summary>
        private void SMSSendForm_Activated(object sender, System.EventArgs e)
        {
            contentTextBox.Focus();
            main.Hide();
        }

        private void SMSSendForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (main.IsDisposed)
            {
                return;
            }
            e.Cancel = true;
            Hide();
            main.Show();
        }

        /// <summary>
        /// Fetches the cookies and free count through GetCookie. On success it shows the count, or
        /// a no-free-messages notice when the count is 0. On failure it shows a message, preceded
        /// by GetCookie's own error box if that method threw.
        /// </summary>
        private void freeCntButton_Click(object sender, EventArgs e)
        {
            UpdateProgress("데이터 전송중", 0);

                UpdateProgress("데이터 전송중", 99);

                if (GetCookie())
                {
                    if (remainCount == 0)
                    {
                        MessageBox.Show("무료 문자가 없습니다.");
                    }
                    else
                    {
                        remainLabel.Text = remainCount + " 건";
                    }
                }
                else
                {
                    MessageBox.Show("정보를 얻는 데 실패했습니다.");
                }


            // Passing null keeps the label text, and 100 hides the panel.
            UpdateProgress(null, 100);
        }

        /// <summary>
        /// Must run after InitializeComponent because it adds the button to panel1. It also makes a
        /// tap on the panel background hide the input panel.
        /// </summary>
        private void InitializeComponentManually()
        {
            this.freeCntButton = new System.Windows.Forms.Button();
            this.inputPanel1 = new InputPanel();
            this.panel1.Controls.Add(this.freeCntButton);
            this.freeCntButton.Location = new System.Drawing.Point(152, 187);
            this.freeCntButton.Name = "freeCntButton";
            this.freeCntButton.Size = new System.Drawing.Size(75, 26);
            this.freeCntButton.TabIndex = 8;
            this.freeCntButton.Text = "무료문자";
            this.freeCntButton.Click += new System.EventHandler(this.freeCntButton_Click);
            this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
        }
        private void TextBox_GotFocus(object sender, EventArgs e)
        {
            // This line of code causes the input panel to be visible if
            // user activates a text box or a combo box.
            try
            {
                inputPanel1.Enabled = true;
            }
            catch
            {
            }
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            // This line of code causes the input panel to be hidden
            // if there are no textbox or combo box active.
            try
            {
                inputPanel1.Enabled = false;
            }
            catch
            {
            }
        }

        #endregion


        /// <summary>
        /// Only turning preview on refreshes it; turning it off leaves the last preview text in
        /// place.
        /// </summary>
        private void previewCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            if (previewCheckBox.Checked)
            {
                Preview();
            }
        }

        /// <summary>
        /// A value of 0 shows the panel, 100 hides it, and other values only move the bar; -1
        /// leaves the bar as it is. A null str keeps the current label text. Both controls are
        /// redrawn immediately so the change appears before a blocking call such as SendSMS.
        /// </summary>
        public void UpdateProgress(string str, int value)
        {
            if (value == 0)
            {
                progressPanel.Visible = true;
            }
            else if (value == 100)
            {
                progressPanel.Visible = false;
            }
            if (str != null)
            {
                progressLabel.Text = str;
            }
            if (value != -1)
            {
                progressBar.Value = value;
            }
            progressBar.Refresh();
            progressLabel.Refresh();
        }

        /// <summary>
        /// A tap on the panel outside the text boxes hides the input panel. Errors from setting
        /// Enabled are ignored, as in the focus handlers.
        /// </summary>
        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                inputPanel1.Enabled = false;
            }
            catch
            {
            }
        }

	}
}
