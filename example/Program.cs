// Console host of the game: the engine player's part. Runs frames in real time, reads typed commands, prints what the game shows.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Keno;
using UnityEngine;
using UnityEngine.UI;

namespace KenoExample
{
	/// <summary>
	/// Drives the game from a console: a background thread queues each typed line, and the main
	/// loop steps the engine at about 30 frames a second, running at most one queued command after
	/// each frame. Report prints scene changes, alerts and messages, keeping what it printed in
	/// static fields so each thing prints once. Commands reach the game by name: Tap searches
	/// active buttons and toggles by object name or label, and Call finds a component type and
	/// public method by reflection and converts the remaining words to its parameters. The loop
	/// ends when the engine asks to quit, on "quit", or once input has ended and the queue is
	/// empty.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Target seconds per frame; at 30 frames a second each frame gets about 33 ms.
		/// </summary>
		const double FrameTime = 1 / 30.0;

		/// <summary>
		/// Filled by the reader thread and drained by the main loop, so it has to be a concurrent
		/// queue rather than a plain one.
		/// </summary>
		static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		/// <summary>
		/// Set by the reader thread once Console.ReadLine returns null at end of input; volatile so
		/// the main loop sees the write without a lock.
		/// </summary>
		static volatile bool inputEnded;

		// What was printed already
		static string sceneName;
		/// <summary>
		/// Alerts are compared by reference, so two alerts that compare equal still print once
		/// each; entries are never removed.
		/// </summary>
		static readonly HashSet<object> alertsShown = new HashSet<object>(ReferenceEqualityComparer.Instance);
		/// <summary>
		/// Last message printed for each MessageOnlyAlert, keyed by reference; Report compares
		/// against it so an unchanged message is not printed again every frame.
		/// </summary>
		static readonly Dictionary<object, string> messagesShown = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
		/// <summary>
		/// Handle on MessageOnlyAlert's private field message; GetField gives null if there is no
		/// such field, and Report then falls back to the visible text.
		/// </summary>
		static readonly FieldInfo alertMessage = typeof(MessageOnlyAlert).GetField("message", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>
		/// Returns 0 on every path. Registration and help come first, then the reader starts, then
		/// the first scene loads and is reported before any frame runs.
		/// </summary>
		public static int Main(string[] args)
		{
			Scenes.Register();
			PrintHelp();

			// Reads input on its own thread so a blocking ReadLine never stalls frames; as a
			// background thread it does not keep the process alive after Main returns.
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					lines.Enqueue(line);
				}
				inputEnded = true;
			});
			reader.IsBackground = true;
			reader.Start();

			Engine.LoadFirstScene();
			Report();

			Stopwatch clock = Stopwatch.StartNew();
			// lastFrame is the clock time of the previous step, and waitUntil the clock time
			// before which no command is taken; both start at 0, so a command can run right after
			// the first frame.
			double lastFrame = 0, waitUntil = 0;
			while (!Engine.QuitRequested)
			{
				// Sleeps only the part of the frame not yet used: if the last step was at 1.000 s
				// and the clock reads 1.020 s, it sleeps about 0.013 s; a slow frame gives a
				// negative value and no sleep.
				double sleep = lastFrame + FrameTime - clock.Elapsed.TotalSeconds;
				if (sleep > 0)
				{
					Thread.Sleep(TimeSpan.FromSeconds(sleep));
				}
				double now = clock.Elapsed.TotalSeconds;
				// A long stall counts as a third of a second at most, as the engine does
				Engine.Step((float)Math.Min(now - lastFrame, 1 / 3.0));
				lastFrame = now;
				Report();

				// One command between two frames; "wait" keeps the frames running
				if (now < waitUntil || Engine.QuitRequested)
				{
					continue;
				}
				// The flag is read before the dequeue: read after it, the reader could queue a
				// last line and set the flag in between, and that line would be dropped when the
				// queue looked empty.
				bool ended = inputEnded;
				if (lines.TryDequeue(out string command))
				{
					// Run returns false only for quit, which leaves the loop without waiting for
					// the engine.
					if (!Run(command, now, ref waitUntil))
					{
						break;
					}
					// Reports again at once, so changes the command made show without waiting for
					// the next frame.
					Report();
				}
				else if (ended)
				{
					break;
				}
			}
			// Reached on all three ways out of the loop: a quit request, the quit command, or end
			// of input.
			Engine.Quit();
			return 0;
		}

		static void PrintHelp()
		{
			// The text lists the commands Run accepts.
			Console.WriteLine(string.Join(Environment.NewLine,
				"Commands:",
				"  tap <object name or label>        taps the newest active, interactable button (or toggle) so named",
				"  call <Component> [<object>] <Method> [<args>]   e.g. call GameUI OnStartButtonClicked,",
				"                                    call Number 7 OnNumberButtonClicked, call RateUs OnStarButtonClicked 5",
				"  open <prefab>                     opens a prefab, e.g. open Help, open Send-Invitation",
				"  wait <seconds>                    lets the game run",
				"  escape                            presses the back key",
				"  answer yes|no                     answers the native alert",
				"  type <text>                       types into the open keyboard",
				"  pause | resume                    sends the app to the background and back",
				"  show [all]                        prints the texts on screen (all: with the board's numbers and balls)",
				"  help | quit"));
		}

		// Runs one command; false ends the program
		static bool Run(string line, double now, ref double waitUntil)
		{
			line = line.Trim();
			if (line.Length == 0)
			{
				return true;
			}
			Console.WriteLine("> " + line);
			// A null separator splits on any whitespace; rest is the line after the first word
			// with inner spacing kept, e.g. "type  Hello  world" gives rest "Hello  world".
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			string rest = line.Substring(words[0].Length).Trim();
			// Command words match in any case.
			switch (words[0].ToLowerInvariant())
			{
				case "help": PrintHelp(); break;
				case "quit": return false;
				case "tap": Tap(rest); break;
				// Call gets the whole line and splits it itself, since its words are positional.
				case "call": Call(line); break;
				// The prefab name is the whole rest of the line, spaces included.
				case "open": Engine.Invoke(() => Globals.Instance.Instantiate<Transform>(rest)); break;
				case "escape": Engine.PressKey(KeyCode.Escape); break;
				case "type": Engine.Invoke(() => TouchScreenKeyboard.Type(rest)); break;
				case "pause": Engine.Pause(true); break;
				case "resume": Engine.Pause(false); break;
				// Only the exact word all adds the board's numbers and balls; anything else gives
				// the plain view.
				case "show": Show(rest == "all"); break;
				case "wait":
					// Invariant culture makes a dot the decimal point; the wait counts from this
					// frame's time, e.g. wait 2.5 at 10 s holds commands until 12.5 s while frames
					// keep running.
					if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
						waitUntil = now + seconds;
					else
						Console.WriteLine("wait <seconds>");
					break;
				case "answer":
					// A null PendingTitle is taken as no native alert waiting; yes maps to the
					// positive button, no to the negative one.
					if (AndroidNativeFunctions.PendingTitle == null)
						Console.WriteLine("no native alert is open");
					else if (rest == "yes" || rest == "no")
						Engine.Invoke(() => AndroidNativeFunctions.Answer(rest == "yes" ? DialogInterface.Positive : DialogInterface.Negative));
					else
						Console.WriteLine("answer yes|no");
					break;
				default: Console.WriteLine("unknown command (try help)"); break;
			}
			return true;
		}

		// Live objects, newest first
		static List<GameObject> Newest()
		{
			// Destroyed objects (null under Unity's equality) and inactive ones are dropped, and
			// the rest is reversed, so the last entries of Engine.Objects come first for Tap and
			// Call.
			List<GameObject> objects = Engine.Objects.Where(go => go != null && go.activeInHierarchy).ToList();
			objects.Reverse();
			return objects;
		}

		// True when a button was tapped
		public static bool Tap(string target)
		{
			// An empty name is refused before any search.
			if (target.Length == 0)
			{
				Console.WriteLine("tap <object name or label>");
				return false;
			}
			List<string> tappable = new List<string>();
			foreach (GameObject go in Newest())
			{
				// A Button is preferred; a Toggle counts only on objects without one, and either
				// must be interactable.
				Selectable selectable = go.GetComponent<Button>();
				if (selectable == null)
				{
					selectable = go.GetComponent<Toggle>();
				}
				if (selectable == null || !selectable.IsInteractable())
				{
					continue;
				}
				// The label is the first Text in the object or its children, trimmed; name or
				// label match in any case, and the first match in newest-first order wins.
				Text label = go.GetComponentInChildren<Text>();
				string text = label != null ? label.text.Trim() : "";
				if (Same(go.name, target) || Same(text, target))
				{
					// The tap goes through Engine.Invoke: a button fires its onClick listeners, a
					// toggle has its isOn flipped.
					Engine.Invoke(() =>
					{
						if (selectable is Button button)
							button.onClick.Invoke();
						else
							((Toggle)selectable).isOn = !((Toggle)selectable).isOn;
					});
					return true;
				}
				// Board numbers stay out of the suggestions so the 80 tiles do not flood them;
				// each suggestion shows the name, with the label in parentheses when it differs.
				if (go.GetComponent<Number>() == null)
				{
					tappable.Add(text.Length == 0 || text == go.name ? go.name : go.name + " (" + text + ")");
				}
			}
			Console.WriteLine("no button \"" + target + "\"; there are: " + string.Join(", ", tappable));
			return false;
		}

		// "call <Component> [<object name>] <Method> [<args>]"; true when the method was called
		public static bool Call(string line)
		{
			// E.g. "call Number 7 OnNumberButtonClicked" gives four words: call, Number, 7 and the
			// method name.
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			// The component type is found by name in any case, first in the assembly holding
			// Globals, then the one holding GameObject; with fewer than three words there is
			// nothing to look up.
			Type type = words.Length < 3 ? null : typeof(Globals).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes())
				.FirstOrDefault(t => Same(t.Name, words[1]) && typeof(Component).IsAssignableFrom(t));
			if (type == null)
			{
				Console.WriteLine("call <Component> [<object name>] <Method> [<args>]: no such component");
				return false;
			}
			// The word after the component is its method, or else the object's name
			int index = 2;
			string objectName = null;
			// The third word becomes an object name only when no method of the type has exactly
			// that name and a further word follows; so "call Number 7 OnNumberButtonClicked" gives
			// object 7 and index 3, while "call GameUI OnStartButtonClicked" keeps index 2.
			if (!type.GetMethods().Any(m => m.Name == words[2]) && words.Length > 3)
			{
				objectName = words[2];
				index = 3;
			}
			string methodName = words[index];
			// args are the words after the method. The first public instance method of that name
			// is chosen whose non-delegate parameters without defaults are no more than the args,
			// and which has such a parameter whenever args are given; "call RateUs
			// OnStarButtonClicked 5" needs one.
			string[] args = words.Skip(index + 1).ToArray();
			// One word for each argument, the rest of the line for the last; a callback parameter prints its answer
			MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == methodName &&
				(args.Length == 0 || WordParameters(m).Length > 0) && WordParameters(m).Count(p => !p.HasDefaultValue) <= args.Length);
			if (method == null)
			{
				Console.WriteLine(type.Name + " has no public method " + methodName + " taking " + args.Length + " argument(s)");
				return false;
			}

			// GetComponent<T>() is built by reflection because the type is only known at run time;
			// the target is the first active object, newest first and with the given name if any,
			// that carries the component.
			MethodInfo getComponent = typeof(GameObject).GetMethods()
				.First(m => m.Name == "GetComponent" && m.IsGenericMethodDefinition && m.GetParameters().Length == 0).MakeGenericMethod(type);
			Component target = Newest().Where(go => objectName == null || Same(go.name, objectName))
				.Select(go => (Component)getComponent.Invoke(go, null)).FirstOrDefault(c => c != null);
			if (target == null)
			{
				Console.WriteLine("no active " + type.Name + (objectName == null ? "" : " on \"" + objectName + "\""));
				return false;
			}

			// The word parameters in order; delegate parameters are not in it and get a printing
			// callback instead.
			List<ParameterInfo> texts = WordParameters(method).ToList();
			int given = Math.Min(args.Length, texts.Count);
			object[] values = new object[method.GetParameters().Length];
			foreach (ParameterInfo p in method.GetParameters())
			{
				int i = texts.IndexOf(p);
				// Each word parameter takes one arg, except the last one given, which takes all
				// remaining words joined by single spaces; with two word parameters and args a b
				// c, the first gets a and the second "b c". Missing ones get their default value.
				string arg = i < 0 || i >= given ? null : i < given - 1 ? args[i] : string.Join(" ", args.Skip(i));
				try
				{
					// A conversion error ends the command before anything is handed to the game.
					values[p.Position] = i < 0 ? Printer(p.ParameterType) : arg == null ? p.DefaultValue : Convert(arg, p.ParameterType);
				}
				catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
				{
					Console.WriteLine("\"" + arg + "\" is no " + p.ParameterType.Name);
					return false;
				}
			}
			// true only means the call was handed to Engine.Invoke, not that it succeeded.
			Engine.Invoke(() =>
			{
				object result;
				try
				{
					result = method.Invoke(target, values);
				}
				catch (TargetInvocationException e)
				{
					// Rethrows the method's own exception with its stack trace instead of the
					// reflection wrapper; the bare throw after it only lets the language see that
					// result is assigned on every path.
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
				// An IEnumerator result is started as a coroutine on the target; any other
				// non-void result prints as "= value".
				if (result is IEnumerator routine && target is MonoBehaviour behaviour)
					behaviour.StartCoroutine(routine);
				else if (method.ReturnType != typeof(void))
					Console.WriteLine("= " + result);
			});
			return true;
		}

		static ParameterInfo[] WordParameters(MethodInfo method)
		{
			// All parameters that are not delegates are filled from typed words.
			return method.GetParameters().Where(p => !typeof(Delegate).IsAssignableFrom(p.ParameterType)).ToArray();
		}

		// A callback that prints what it is given, e.g. "= True"
		static Delegate Printer(Type type)
		{
			// Builds a delegate of the given type from its Invoke signature; each argument is
			// boxed to object, joined with spaces and printed after "= ", so a callback given 3
			// and x prints "= 3 x".
			ParameterExpression[] parameters = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
			Expression text = Expression.Call(typeof(string).GetMethod("Join", new[] { typeof(string), typeof(object[]) }), Expression.Constant(" "),
				Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
			Expression print = Expression.Call(typeof(Console).GetMethod("WriteLine", new[] { typeof(string) }),
				Expression.Call(typeof(string).GetMethod("Concat", new[] { typeof(string), typeof(string) }), Expression.Constant("= "), text));
			return Expression.Lambda(type, print, parameters).Compile();
		}

		static object Convert(string text, Type type)
		{
			// An enum takes a member name in any case, or its number; other types go through
			// ChangeType with invariant culture, and its format, cast and overflow errors are the
			// ones Call catches.
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		// Every active text with something in it, as "<object path>: <text>"
		static void Show(bool all)
		{
			// Goes through the live, active objects in Engine.Objects order and skips texts that
			// are disabled, empty or hidden.
			foreach (GameObject go in Engine.Objects.Where(go => go != null && go.activeInHierarchy).ToList())
			{
				Text text = go.GetComponent<Text>();
				if (text == null || !text.enabled || string.IsNullOrEmpty(text.text) || Hidden(go.transform, all))
				{
					continue;
				}
				string path = go.name;
				// The path runs from the root, e.g. a bet label prints as
				// GameUI/BetSelectionAlert/Bet1/Text.
				for (Transform parent = go.transform.parent; parent != null; parent = parent.parent)
				{
					path = parent.name + "/" + path;
				}
				Console.WriteLine(path + ": " + OneLine(text.text));
			}
		}

		// A text faded out with its screen (like the hidden bet selection), or one of the 80 numbers or 20 balls
		static bool Hidden(Transform transform, bool all)
		{
			// Walks from the text's own object up to the root: a CanvasGroup at alpha 0 or below
			// on any of them hides it, and without all, so does a Number or Ball.
			for (; transform != null; transform = transform.parent)
			{
				CanvasGroup group = transform.GetComponent<CanvasGroup>();
				if ((group != null && group.alpha <= 0) ||
					(!all && (transform.GetComponent<Number>() != null || transform.GetComponent<Ball>() != null)))
				{
					return true;
				}
			}
			return false;
		}

		// Prints the scene when it changes, each new alert, and each new message of a message alert
		static void Report()
		{
			// Called after every frame and command; comparing against the stored state keeps
			// repeated calls from printing anything twice.
			if (Engine.ActiveSceneName != sceneName)
			{
				sceneName = Engine.ActiveSceneName;
				Console.WriteLine("[scene] " + sceneName);
			}
			foreach (GameObject go in Engine.Objects.Where(go => go != null).ToList())
			{
				CustomAlert alert = go.GetComponent<CustomAlert>();
				// HashSet.Add is false for an alert seen before, so each alert prints once, when
				// first found; its buttons are the labels of the active ones among left, center
				// and right, joined as left/right.
				if (alert != null && alertsShown.Add(alert))
				{
					IEnumerable<string> buttons = new[] { alert.leftButton, alert.centerButton, alert.rightButton }
						.Where(b => b != null && b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<Text>()?.text);
					Console.WriteLine("[alert] " + OneLine(alert.titleText.text) + ": " + OneLine(alert.messageText.text) +
						" [" + string.Join("/", buttons) + "]");
				}
				MessageOnlyAlert messageAlert = go.GetComponent<MessageOnlyAlert>();
				if (messageAlert != null)
				{
					// The message without the dots its animation puts after it
					string message = alertMessage?.GetValue(messageAlert) as string ?? messageAlert.messageText.text;
					// Prints when the message is new for this alert or has changed, and never when
					// it is empty; the stored value is updated either way, so going back to an
					// earlier text after a change prints it again.
					if ((!messagesShown.TryGetValue(messageAlert, out string shown) || shown != message) && message.Length > 0)
					{
						Console.WriteLine("[message] " + OneLine(message));
					}
					messagesShown[messageAlert] = message;
				}
			}
		}

		static string OneLine(string text)
		{
			// Null becomes empty, carriage returns are dropped and line feeds become spaces, so
			// "a\r\nb" prints as "a b".
			return (text ?? "").Replace("\r", "").Replace("\n", " ");
		}

		static bool Same(string a, string b)
		{
			// Ordinal and ignoring case, so culture never changes how names match.
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
