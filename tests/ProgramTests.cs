/*
 * Each test runs ObdaTec.exe's Main through Box, which loads it into a new AppDomain on an STA
 * thread, waits for the first visible form and records its caption, message text and button
 * labels. Box then clicks the requested button and keeps Main's return value as Code. The tests
 * check how command-line words become the message, caption, buttons and exit code. Option errors
 * end the whole process, so that case runs the exe under mono and presses Return in its window
 * with xdotool.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObdaTec.Tests
{
	// Runs ObdaTec.exe's Main in an AppDomain of its own, so its static options start anew, and
	// answers the box it shows by clicking the button with the given text.
	public class Box : MarshalByRefObject
	{
		/// <summary>
		/// These fields are set inside the other domain and read back through the proxy that Show
		/// returns, because Box derives from MarshalByRefObject.
		/// </summary>
		public string Title, Message, Buttons;
		public int Code;

		public void Run(string exe, string[] args, string click)
		{
			// A WinForms timer fires on this thread's message loop, so it only ticks while Main's
			// box is pumping messages; every 100 ms it looks for a visible form.
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
				if (form == null) return;
				// Stopping the timer first means the box is read and answered only once.
				timer.Stop();
				Title = form.Text;
				// The text is read from the form's non-public instance field msgbox_text by
				// reflection.
				Message = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				var buttons = form.Controls.OfType<Button>().ToList();
				Buttons = string.Join(",", buttons.Select(b => b.Text));
				// A box without that button is closed, so the test fails instead of waiting forever.
				var button = buttons.FirstOrDefault(b => b.Text == click);
				if (button != null) button.PerformClick(); else form.Close();
			};
			timer.Start();
			// ExecuteAssembly blocks until Main returns and gives back its int result.
			Code = AppDomain.CurrentDomain.ExecuteAssembly(exe, args);
		}

		public static Box Show(string click, params string[] args)
		{
			// The new domain copies the test domain's setup, so it finds the same assemblies.
			var domain = AppDomain.CreateDomain("ObdaTec", null, AppDomain.CurrentDomain.SetupInformation);
			var box = (Box)domain.CreateInstanceAndUnwrap(typeof(Box).Assembly.FullName, typeof(Box).FullName);
			var thread = new Thread(() => box.Run(typeof(Program).Assembly.Location, args, click));
			// WinForms forms need a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// After Join, Run has finished and the fields hold their final values.
			thread.Join();
			return box;
		}
	}

	public class ProgramTests
	{
		// Main reads its own name from the process that runs it: here the test host.
		static readonly string Name = System.IO.Path.GetFileNameWithoutExtension(Application.ExecutablePath);

		[Fact]
		public void MessageJoinsWordsAndBreaksLinesAtNewLineAndCr()
		{
			// Only the exact words NewLine and Cr become line breaks; the lower-case forms are
			// kept as text.
			var box = Box.Show("OK", "A", "NewLine", "B", "Cr", "C", "newline", "cr");
			Assert.Equal("A\nB\nCnewlinecr", box.Message);
			Assert.Equal("OK", box.Buttons);
			Assert.Equal(4, box.Code);
		}

		[Fact]
		public void TitleSetsTheCaptionElseTheProgramsName()
		{
			Assert.Equal("Greeting", Box.Show("OK", "-Title", "Greeting", "Hi").Title);
			Assert.Equal(Name, Box.Show("OK", "Hi").Title);
		}

		[Theory]
		[InlineData("AbortRetryIgnore", "Abort,Retry,Ignore", "Abort", 0)]
		[InlineData("okcancel", "OK,Cancel", "Cancel", 1)]
		[InlineData("ABORTRETRYIGNORE", "Abort,Retry,Ignore", "Ignore", 2)]
		[InlineData("YesNo", "Yes,No", "No", 3)]
		[InlineData("OK", "OK", "OK", 4)]
		[InlineData("RetryCancel", "Retry,Cancel", "Retry", 5)]
		[InlineData("YesNoCancel", "Yes,No,Cancel", "Yes", 6)]
		[InlineData("Maybe", "OK", "OK", 4)]
		public void ButtonTypePicksTheButtonsAndTheExitCodeNamesTheClickedOne(string type, string buttons, string click, int code)
		{
			var box = Box.Show(click, "-ButtonType", type, "Hi");
			Assert.Equal(buttons, box.Buttons);
			Assert.Equal(code, box.Code);
		}

		[Fact]
		public void UseNlcodeBreaksLinesAtBackslashNEvenAcrossWords()
		{
			// The trailing backslash of one word and the following "n" are joined into a break, so
			// "\n" may span two words.
			Assert.Equal("a\nb\n", Box.Show("OK", "-UseNlcode", "a\\nb\\", "n").Message);
			Assert.Equal("a\\nb", Box.Show("OK", "a\\nb").Message);
		}

		[Fact]
		public void OptionsAloneShowTheUsageWithVersionAndName()
		{
			var box = Box.Show("OK", "-Title", "Help");
			Assert.Contains("version: 2.2019-01-26", box.Message);
			Assert.Contains(Name + ".exe -Title foo -ButtonType YesNoCancel", box.Message);
			Assert.DoesNotContain("ObdaTec", box.Message);
			Assert.Equal(4, box.Code);
		}

		[Fact]
		public void OptionsTakeSlashOrDashInAnyCaseAndEndAtTheFirstWord()
		{
			// Options stop at "Hi", so the later "-Title" becomes message text, while "-usenlcode"
			// still turns x\ny into a break.
			var box = Box.Show("OK", "/TITLE", "Greeting", "-usenlcode", "Hi", "-Title", "x\\ny");
			Assert.Equal("Greeting", box.Title);
			Assert.Equal("Hi-Titlex\ny", box.Message);
		}

		// An option error ends the process, so ObdaTec.exe runs under mono on its own.
		[Theory]
		[InlineData("-Foo", "Hi")]
		[InlineData("-Title")]
		[InlineData("-ButtonType")]
		public void OptionErrorShowsTheErrorAndExitsWithMinusOne(params string[] args)
		{
			var exe = typeof(Program).Assembly.Location;
			using (var run = Process.Start("mono", "\"" + exe + "\" " + string.Join(" ", args)))
			using (var key = Process.Start("xdotool", "search --sync --name ObdaTec key --window %1 Return"))
			{
				// xdotool's --sync waits for a window named ObdaTec. Main's -1 shows up as exit
				// code 255.
				Assert.True(run.WaitForExit(30000) && key.WaitForExit(5000));
				Assert.Equal(0, key.ExitCode);
				Assert.Equal(255, run.ExitCode);
			}
		}
	}
}
