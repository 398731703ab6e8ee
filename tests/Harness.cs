using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZaldeNex.Tests
{
	/// <summary>
	/// Runs every test body on one thread, which owns all the forms and pumps their messages, and
	/// closes the message boxes the client shows, keeping their text in Messages.
	/// </summary>
	public static class Ui
	{
		private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		public static readonly List<string> Messages = new List<string>();

		static Ui()
		{
			Thread thread = new Thread(() =>
			{
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) => DismissMessageBoxes();
				timer.Start();
				foreach (Action a in work.GetConsumingEnumerable())
					a();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		private static void DismissMessageBoxes()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			{
				if (f.GetType().Name != "MessageBoxForm")
					continue;
				FieldInfo[] fields = f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				Messages.Add(string.Join("|", fields.Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f))));
				f.Close();
			}
		}

		public static void Run(Action body)
		{
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			work.Add(() =>
			{
				try { Messages.Clear(); body(); }
				catch (Exception e) { error = e; }
				finally { Client.Close(); done.Set(); }
			});
			if (!done.Wait(180000))
				throw new TimeoutException("the test body did not end");
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>Pumps the form messages until cond holds.</summary>
		public static void WaitFor(Func<bool> cond, string what, int ms = 15000)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!cond())
			{
				if (sw.ElapsedMilliseconds > ms)
					throw new TimeoutException("waited for " + what);
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		public static void Pump(int ms)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		public static T Field<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		public static void Click(object form, string menu)
		{
			Field<MenuItem>(form, menu).PerformClick();
		}
	}

	/// <summary>The stand-in server of stubs/, started for one test class.</summary>
	public class StandIn : IDisposable
	{
		public static readonly string Root = FindRoot();
		public readonly string Records = Path.Combine(Path.GetTempPath(), "zaldenex-records-" + Guid.NewGuid().ToString("N"));
		private readonly Process process;

		private static string FindRoot()
		{
			string dir = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
			while (!File.Exists(Path.Combine(dir, "stubs", "server.py")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}

		public StandIn()
		{
			ProcessStartInfo info = new ProcessStartInfo("python3", "stubs/server.py")
			{
				WorkingDirectory = Root,
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			info.EnvironmentVariables["STUB_RECORDS"] = Records;
			Environment.SetEnvironmentVariable("STUB_RECORDS", Records);
			process = Process.Start(info);
			if (process.StandardOutput.ReadLine() != "stand-in server ready")
				throw new InvalidOperationException("the stand-in server did not start (are its ports taken?)");
		}

		public string Record(string name)
		{
			string path = Path.Combine(Records, name);
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
			process.WaitForExit();
		}
	}

	/// <summary>The client as the program starts it, with the settings that stubs/ ships.</summary>
	public static class Client
	{
		public static string ExeDir
		{
			get { return Path.GetDirectoryName(typeof(MainForm).Assembly.Location); }
		}

		public static MainForm Start()
		{
			File.Copy(Path.Combine(StandIn.Root, "stubs", "property.txt"), Path.Combine(ExeDir, "property.txt"), true);
			MainForm main = new MainForm();
			main.Show();
			return main;
		}

		public static MainForm Login(string id, string pw)
		{
			return Login(Start(), id, pw);
		}

		public static MainForm Login(MainForm main, string id, string pw)
		{
			main.loginPanel.id1TextBox.Text = id;
			Ui.Field<TextBox>(main.loginPanel, "pwTextBox").Text = pw;
			main.Login();
			return main;
		}

		/// <summary>Logs out and closes every form, so that no thread of the client is left.</summary>
		public static void Close()
		{
			if (MainForm.main != null)
				MainForm.main.Logout();
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != MainForm.main).ToList())
				f.Close();
			if (MainForm.main != null)
				MainForm.main.Dispose();
			MainForm.main = null;
			Ui.Pump(300);
		}
	}

	/// <summary>
	/// A connection of the tests' own, read line by line on the test thread while the forms go on
	/// getting their messages. A CTOC line comes back with its payload after a '\n'.
	/// </summary>
	public class Wire : IDisposable
	{
		public readonly Socket Socket;
		private readonly List<byte> buffer = new List<byte>();

		public Wire(int port)
		{
			Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			Socket.Connect("127.0.0.1", port);
		}

		public Wire(Socket socket)
		{
			Socket = socket;
		}

		public void Send(string text)
		{
			Socket.Send(Encoding.UTF8.GetBytes(text));
		}

		public void Send(byte[] data)
		{
			Socket.Send(data);
		}

		private void Fill(Func<bool> enough, string what)
		{
			Ui.WaitFor(() =>
			{
				if (Socket.Available > 0)
				{
					byte[] data = new byte[Socket.Available];
					buffer.AddRange(data.Take(Socket.Receive(data)));
				}
				return enough();
			}, what);
		}

		public byte[] ReadBytes(int count)
		{
			Fill(() => buffer.Count >= count, count + " bytes");
			byte[] data = buffer.Take(count).ToArray();
			buffer.RemoveRange(0, count);
			return data;
		}

		public string ReadLine()
		{
			Fill(() => buffer.Contains((byte)'\n'), "a line");
			string line = Encoding.UTF8.GetString(ReadBytes(buffer.IndexOf((byte)'\n') + 1)).TrimEnd('\r', '\n');
			if (line.StartsWith("CTOC "))
				line += "\n" + Encoding.UTF8.GetString(ReadBytes(int.Parse(line.Split(' ')[4])));
			return line;
		}

		/// <summary>Reads lines until one starts with prefix, and returns it.</summary>
		public string Expect(string prefix)
		{
			string line;
			while (!(line = ReadLine()).StartsWith(prefix))
			{
			}
			return line;
		}

		public void Dispose()
		{
			Socket.Close();
		}
	}

	/// <summary>
	/// A login server of the tests' own on 127.0.0.2, which sends the client on to a main server
	/// of the test: serve gets each main connection there, and Main is the last one.
	/// </summary>
	public class OwnServer : IDisposable
	{
		private readonly TcpListener login = new TcpListener(IPAddress.Parse("127.0.0.2"), 5004), main = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
		public Socket Main;

		public OwnServer(Action<Socket> serve)
		{
			login.Start();
			main.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						using (Socket client = login.AcceptSocket())
							foreach (string answer in new[] { "PVER 1", "AUTH 2", "REQS 3 DES 127.0.0.2 " + ((IPEndPoint)main.LocalEndpoint).Port })
							{
								client.Receive(new byte[256]);
								client.Send(Encoding.ASCII.GetBytes(answer + "\r\n"));
							}
						Main = main.AcceptSocket();
						serve(Main);
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>Passes the main connection on to the stand-in.</summary>
		public static void Relay(Socket front)
		{
			Socket back = new Wire(5005).Socket;
			Pipe(front, back);
			Pipe(back, front);
		}

		/// <summary>Passes bytes from one socket to the other until either ends, then closes both.</summary>
		private static void Pipe(Socket from, Socket to)
		{
			new Thread(() =>
			{
				try
				{
					byte[] buffer = new byte[4096];
					int count;
					while ((count = from.Receive(buffer)) > 0)
						to.Send(buffer, count, SocketFlags.None);
				}
				catch (Exception)
				{
				}
				finally
				{
					from.Close();
					to.Close();
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			login.Stop();
			main.Stop();
		}
	}

	/// <summary>A second user, logged in through the stand-in by the tests' own sockets.</summary>
	public class RawUser : IDisposable
	{
		public readonly string Id;
		public readonly Wire Main;
		private int trid = 1;

		public RawUser(string id, string pw, char status = 'O')
		{
			Id = id;
			using (Wire login = new Wire(5004))
			{
				login.Send("PVER 1 3.871 3.0\r\n");
				login.ReadLine();
				login.Send("AUTH 2 DES\r\n");
				login.ReadLine();
				login.Send("REQS 3 DES " + id + "\r\n");
				Main = new Wire(int.Parse(login.ReadLine().Split(' ')[4]));
			}
			string hash = string.Concat(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(pw.ToLower() + id)).Select(b => b.ToString("x2")));
			Main.Send("LSIN 4 " + id + " " + hash + " MD5 3.871 UTF8\r\n");
			Main.Expect("LSIN");
			Main.Send("ONST 5 " + status + " 0\r\n");
			Main.Expect("ONST");
		}

		public void Send(string line)
		{
			Main.Send(line.Replace("#", (trid++).ToString()) + "\r\n");
		}

		public void SendCtoc(string to, string payload)
		{
			Main.Send("CTOC " + trid++ + " " + to + " N " + Encoding.UTF8.GetByteCount(payload) + "\r\n" + payload);
		}

		/// <summary>Opens a chat room and enters it; returns the chat connection and room address.</summary>
		public Wire OpenChat(out string[] room)
		{
			Send("RESS #");
			room = Main.Expect("RESS").Split(' ').Skip(2).ToArray();
			Wire chat = new Wire(int.Parse(room[1]));
			chat.Send("ENTR 1 " + Id + " raw raw " + room[2] + " UTF8 P\r\n");
			chat.Expect("ENTR");
			return chat;
		}

		/// <summary>
		/// Opens a room, invites the client's user into it, and waits until the client is in.
		/// </summary>
		public Wire InviteClient(string to, out ChatForm form)
		{
			string[] room;
			Wire chat = OpenChat(out room);
			SendCtoc(to, "INVT " + Id + " " + string.Join(" ", room));
			Ui.WaitFor(() => Friend(Id).chatForm != null && Friend(Id).chatForm.chattingList.Contains(Id), "the chat window");
			form = Friend(Id).chatForm;
			chat.Expect("JOIN");
			return chat;
		}

		public static ZaldeNex.Entity.Friend Friend(string id)
		{
			return ZaldeNex.Entity.Friend.GetFriendByID(id);
		}

		public void Dispose()
		{
			Main.Dispose();
		}
	}
}
