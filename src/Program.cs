/*
 * Shows a Windows message box built from the command line and returns a number for the clicked
 * button as the exit code. Main reads leading options (-title, -buttontype, -usenlcode, with a /
 * or - prefix and any letter case) into static fields. It stops at the first argument that is not
 * an option and joins the remaining arguments into the message text. With no message arguments it
 * shows a usage text instead. An option error shows the message in a box and exits with -1.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;

namespace ObdaTec
{
	static class Program
	{
		private static string versionstring = "2.2019-01-26";

		private static string  TitleArg = "ObdaTec";
		private static string  ButtontypeArg = "ok";
		private static bool  IsUseNlcode = false;
		private static string  progname = "";
		/// <summary>
		/// Holds the total argument count while options are parsed, then the count of message
		/// arguments.
		/// </summary>
		private static int  Nargs ;
		private static string [] Args ;

		/// <summary>
		/// Advances ip to the argument after the option and returns it, so the caller's loop skips
		/// that value. For args {"-title","foo"} and ip 0, ip becomes 1 and "foo" is returned.
		/// </summary>
		public static string
		   getnextarg(string optstr,
		              string[] args,
	                  ref int ip)
		{
			ip = ip + 1;
			// Compares against the Nargs field rather than args.Length, so Nargs must already hold
			// cargs.Length; an option given as the last argument throws.
			if (ip < Nargs == false)
			{
				throw new Exception(optstr + " needs a string argument");
			}
			return args[ip];
		}
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static int
			Main(string[] cargs)
		{
			string
				arg;
			int
				n = 0;
			MessageBoxButtons
				mbb;
			string
				buff;
			int
				Mbreturn;

			progname =
				Path.GetFileNameWithoutExtension(Application
					                                 .ExecutablePath
				);
			TitleArg = progname;

			arg = "";
			Nargs = cargs.Length;

			// rem judges if input is a option
			var isOption = new Func<string,string,bool>(
				(input,optionName) => Regex.IsMatch(input,$@"^(/|-){optionName}$")
			);
			var isTitleOption = new Func<string,bool>(
				(input) => isOption(input,"title")
			);
			var isButtontypeOption = new Func<string,bool>(
				(input) => isOption(input,"buttontype")
			);
			var isUseNlcodeOption = new Func<string,bool>(
				(input) => isOption(input, "usenlcode")
			);

			try
			{
				for (n = 0; n < Nargs; n++)
				{
				  	arg = cargs[n];

					// Any argument starting with / or - counts as an option, so an unknown one
					// throws instead of becoming message text.
					if (Regex.IsMatch(arg, "^(/|-)"))
					{
						var optvar = arg.ToLower();
						if (isTitleOption(optvar))
						{
							TitleArg =
								getnextarg(arg,
							               cargs,
							               ref n);
						}
						else if (isButtontypeOption(optvar))
						{
							ButtontypeArg =
								getnextarg(arg, cargs, ref n);
						}
						else if (isUseNlcodeOption(optvar))
						{
							IsUseNlcode = true;
						}
						else
						{
							throw new Exception(arg + ": unrecognised option");
						}
					}
					else
					{
						// Leaves n at the first message argument; if every argument is an option,
						// n ends equal to Nargs.
						break;
					}
				  }
			}
			  catch (Exception exc)
			  {
				  MessageBox.Show(exc.Message, progname);
				  Application.Exit();
				  // Ends the process here, so the code below never runs after an option error.
				  System.Environment.Exit(-1);
			  }

			// rem uses MessageBoxButtons value from ButtontypeArg
			ButtontypeArg = ButtontypeArg.ToLower();
			switch (ButtontypeArg)
			{
				case "abortretryignore":
					mbb = MessageBoxButtons.AbortRetryIgnore;
					break;
				case "ok":
					mbb = MessageBoxButtons.OK;
					break;
				case "okcancel":
					mbb = MessageBoxButtons.OKCancel;
					break;
				case "yesno":
					mbb = MessageBoxButtons.YesNo;
					break;
				case "yesnocancel":
					mbb = MessageBoxButtons.YesNoCancel;
					break;
				case "retrycancel":
					mbb = MessageBoxButtons.RetryCancel;
					break;
				// An unrecognised button type silently falls back to OK.
				default:
					mbb = MessageBoxButtons.OK;
					break;

			}

			// rem reads strings for MessageBox
			Nargs = Nargs - n;
			if ( Nargs > 0)
				Args = new string[Nargs];
			// For "-title foo hello world", n is 2 and Nargs becomes 4 - 2 = 2. Args is only
			// allocated when Nargs is positive, and this loop does not run otherwise.
			for (int i = 0;
			     i < Nargs;
			     i++)
			{
				Args[i] = cargs[i + n];
			}

			// rem make a string for MessageBox
			buff = "";
			if (Nargs > 0)
			{
				for (int i = 0;
				     i < Nargs;
				     i++)
				{
					// Only whole arguments exactly equal to "NewLine" or "Cr" become line breaks;
					// other arguments are joined with no separator, so "a b" becomes "ab".
					if (Args[i] == "NewLine")
					{
						buff = buff + Environment.NewLine;
					}
					else if (Args[i] == "Cr")
					{
						buff = buff + Environment.NewLine;
					}
					else
					{
						buff = buff + Args[i];
					}
				}
				if (IsUseNlcode)
				{
					// Replaces the two-character sequence backslash and n, not an actual newline
					// character.
					buff = buff.Replace("\\n",
					                    Environment.NewLine);
				}
			}
			else
			{
				// display how to use ObdaTec.exe,
				// when invoked ObdaTec.exe without no argument
				buff = @"
version: versionstring

呼び出し例

  ObdaTec.exe -Title foo -ButtonType YesNoCancel ^
  ボタンを NewLine クリックしてください。

引数をとるオプション -Title を指定すると、引数文字列をメッセージ・ボックスのタイトル部分に表示します。

デフォールトでは、ボタンの種類は OK ですが、引数をとるオプション -ButtonType オプションを指定して、表示されるボタンの種類 (AbortRetryIgnore, OK, OKCancel, YesNo, YesNoCancel, RetryCancel) を指定できます。

文字列 NewLine または Cr があるとそこで改行されます。呼び出し例では、「ボタンを」で改行し、つぎの行に「クリックしてください。」と表示されます。

-UseNlcode を指定すると、文字列の中に \n があるとそこで改行されます。-UseNlcode を指定しなければ、文字列の中に \n があってもそこで改行されることはありません。

ObdaTec.exe はユーザがクリックしたボタンがどれかを示す整数値を返します。

返された整数値とボタンの対応は、0->Abort, 1->Cancel, 2->Ignore, 3->No, 4->OK, 5->Retry, 6->Yes です。

引数を指定せずに ObdaTec.exe を起動するとこの使用説明文が表示されます。

";
				buff = buff.Replace("versionstring",versionstring);
				// This also replaces ObdaTec in the help text with the actual executable name, so
				// the examples match a renamed copy.
				buff = buff.Replace("ObdaTec",progname);
			}

			// rem calls MessageBox and sets the value of Mbreturn
			// rem  which specifies button the user selected
			Mbreturn = 4; // OK button
			// Mbreturn was preset to 4, so any result not matched below returns 4.
			var mbr = MessageBox.Show(buff,
			                          TitleArg, mbb);
			// Maps results to 0–6 in alphabetical button order, matching the table in the usage
			// text.
			switch (mbr)
			{
				case DialogResult.Abort:
					Mbreturn = 0;
					break;
				case DialogResult.Cancel:
					Mbreturn = 1;
					break;
				case DialogResult.Ignore:
					Mbreturn = 2;
					break;
				case DialogResult.No:
					Mbreturn = 3;
					break;
				case DialogResult.OK:
					Mbreturn = 4;
					break;
				case DialogResult.Retry:
					Mbreturn = 5;
					break;
				case DialogResult.Yes:
					Mbreturn = 6;
					break;
			}
			return Mbreturn;
		}
	}
}
