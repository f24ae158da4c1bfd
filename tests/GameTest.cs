/*
 * Gives each test a fresh game and a way to drive it. The constructor clears static state left by
 * the last test, starts a GameServer on an OS-chosen port, and points the game at it and at a new
 * temp data folder through environment variables; Dispose undoes all of this. Tests move the game
 * only by stepping the engine clock in 1/30 s frames through Run and RunUntil, tapping by name or
 * label, and reading active components through Find and Alert. Test parallelization is off because
 * environment variables, statics and the console are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Facebook.Unity;
using KenoExample;
using KenoServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keno.Tests
{
	// One fresh game per test: the host's scenes and prefabs, a server stand-in on a free loopback port, an empty data
	// folder, and a frame clock stepped by the test (about six game seconds per real second, so real HTTP keeps up).
	public abstract class GameTest : IDisposable
	{
		protected readonly GameServer server;
		/// <summary>
		/// A GUID per instance keeps each test's data folder apart; Dispose deletes it.
		/// </summary>
		protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "keno-test-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// OnLog adds the text of each logged exception here, and RunUntil's timeout message joins
		/// them with " | ".
		/// </summary>
		protected readonly List<string> exceptions = new List<string>();

		protected GameTest(string gameInfoJson = null)
		{
			Scenes.Register();
			// Clears singletons and static delegates the previous game left behind, so the new
			// game does not pick up a stale instance.
			ResetProcess();
			Prime31.EtceteraAndroid.ScheduledNotifications.Clear();
			FB.SentRequests.Clear();
			FB.Shares.Clear();
			server = new GameServer(gameInfoJson);
			// Port 0 lets the OS choose a free port, which is read back through server.Port for
			// KENO_SERVER.
			server.Start(0);
			Environment.SetEnvironmentVariable("KENO_SERVER", "127.0.0.1:" + server.Port);
			Environment.SetEnvironmentVariable("KENO_DATA_DIR", dataDir);
			Environment.SetEnvironmentVariable("KENO_DEVICE_ID", "test-device");
			// Setting null deletes the variable, so a Facebook graph or permission setting from an
			// earlier test does not carry over.
			Environment.SetEnvironmentVariable("KENO_FB_GRAPH", null);
			Environment.SetEnvironmentVariable("KENO_DENY_PERMISSION", null);
			Application.logMessageReceived += OnLog;
		}

		// A new process: no singletons, static callbacks or Facebook login of the last game
		static void ResetProcess()
		{
			Engine.Reset();
			foreach (Type type in typeof(Data).Assembly.GetTypes().Concat(typeof(FB).Assembly.GetTypes()))
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					// Only writable static fields are nulled, and only those that hold their own
					// type (a singleton) or any delegate. Readonly and const fields are skipped,
					// and so are fields of open generic types, which cannot be set.
					if (!field.IsInitOnly && !field.IsLiteral && !type.IsGenericTypeDefinition &&
						(field.FieldType == type || typeof(Delegate).IsAssignableFrom(field.FieldType)))
					{
						field.SetValue(null, null);
					}
				}
			}
		}

		void OnLog(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception)
			{
				exceptions.Add(condition);
			}
		}

		public void Dispose()
		{
			// logMessageReceived is a static event, so it would keep this test alive and record
			// the next test's exceptions if it stayed subscribed.
			Application.logMessageReceived -= OnLog;
			Engine.Reset();
			server.Stop();
			// An IOException, such as one from a file that is still open, is swallowed so cleanup
			// does not fail the test.
			try { Directory.Delete(dataDir, true); } catch (IOException) { }
		}

		// Starts the game and waits for the lobby; a new player then plays as guest
		protected void StartGame(bool asGuest = true)
		{
			Engine.LoadFirstScene();
			// The 30 s limit counts game seconds, which is 900 frames, not wall time.
			RunUntil(() => Engine.ActiveSceneName == "Lobby" && MainController.Instance != null, 30);
			Run(0.5f);
			// Login is looked for only when asGuest is true; RestartGame passes false, so a
			// returning player is never tapped in as a guest.
			if (asGuest && Find<Login>() != null)
			{
				Tap("Guest");
				Run(0.2f);
			}
		}

		// Restarts the program on the same data folder and server
		protected void RestartGame()
		{
			Engine.Quit();
			ResetProcess();
			Application.logMessageReceived += OnLog;
			StartGame(false);
		}

		protected void EnterRoom(string banner)
		{
			Tap(banner);
			RunUntil(() => Engine.ActiveSceneName.StartsWith("Game") && GameController.Instance != null);
			Run(0.5f);
		}

		protected void Run(float seconds)
		{
			// A 0.5 s run is 15 frames. The 5 ms sleep per frame gives background HTTP real time
			// to answer.
			for (float t = 0; t < seconds; t += 1 / 30f)
			{
				Engine.Step(1 / 30f);
				Thread.Sleep(5);
			}
		}

		protected void RunUntil(Func<bool> condition, float seconds = 15)
		{
			// The condition is checked before each frame, so a condition that is already true
			// costs no frame.
			for (float t = 0; !condition(); t += 1 / 30f)
			{
				// The test fails once game time reaches the limit; the default 15 s is 450 frames.
				Assert.True(t < seconds, "timed out; exceptions: " + string.Join(" | ", exceptions));
				Engine.Step(1 / 30f);
				Thread.Sleep(5);
			}
		}

		protected static void Tap(string nameOrLabel)
		{
			// Program.Tap returns false when nothing matches, and the assert turns that into a
			// failure that names the target.
			Assert.True(KenoExample.Program.Tap(nameOrLabel), "nothing to tap: " + nameOrLabel);
		}

		protected static void Call(string command)
		{
			Assert.True(KenoExample.Program.Call("call " + command), "cannot call " + command);
		}

		protected static T Find<T>() where T : Component
		{
			// LastOrDefault returns the match that comes last in Engine.Objects among active
			// objects, or null if there is none.
			return Engine.Objects.Where(go => go != null && go.activeInHierarchy).Select(go => go.GetComponent<T>()).LastOrDefault(c => c != null);
		}

		protected static CustomAlert Alert(string title)
		{
			// Matching on title tells apart alerts of the same type that are open at once.
			return Engine.Objects.Where(go => go != null && go.activeInHierarchy).Select(go => go.GetComponent<CustomAlert>())
				.LastOrDefault(a => a != null && a.titleText.text == title);
		}

		protected static string MessageAlertText()
		{
			MessageOnlyAlert alert = Find<MessageOnlyAlert>();
			return alert == null ? null : alert.messageText.text;
		}

		/// <summary>
		/// The value is in cents: 100000 is $1,000.
		/// </summary>
		protected static long Cash { get { return Data.Instance.m_CashInCents; } }
	}
}
