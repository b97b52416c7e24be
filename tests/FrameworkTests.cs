/*
 * Checks the framework beneath the game in four ways. One test starts a whole TestGame and reads
 * its captured log and the objects it created. Another writes two temporary configuration files
 * into the Resources folder beside the test binaries and asks a Configurator about them. The last
 * two build an EventDispatcher and a small StateMachine by hand; the state machine test resets
 * EngineHost first and then steps it once itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The framework under the game: start-up, events, configuration and the state machine.</summary>
	public class FrameworkTests
	{
		[Fact]
		public void BootstrapRunsEveryConfiguredActionThenBeginsAtAgeGate()
		{
			// Constructing TestGame runs the whole start-up, so every check below reads what it
			// left behind; leaving the using block disposes the game.
			using (TestGame game = new TestGame())
			{
				string log = game.Log.ToString();
				BaseGameController bootstrap = BaseGameController.Instance;
				Assert.True(bootstrap.InitManager.IsComplete);
				// Each configured action is a full type name, but the log line names only the part
				// after the last dot: "A.B.InitFoo" gives "InitFoo". A name without a dot gives
				// LastIndexOf -1, so Substring(0) keeps the whole name.
				foreach (string action in bootstrap.mInitActions)
					Assert.Contains("Init action complete: " + action.Substring(action.LastIndexOf('.') + 1), log);

				// These managers must exist as components that FindObjectOfType can find.
				// ComScoreAndroidManager is checked only through its log line.
				foreach (Type manager in new[] { typeof(BurstlyAndroidManager), typeof(GooglePlayGameServicesAndroidManager), typeof(ABTestAndroidManager), typeof(EmailAndroidManager), typeof(AnalyticsManager) })
					Assert.True(UnityEngine.Object.FindObjectOfType(manager) != null, manager.Name + " not created");
				Assert.Contains("Created ComScoreAndroidManager", log);
				// GCS, enabled in the configuration, made its cache under the data folder.
				Assert.True(Directory.Exists(Path.Combine(game.DataPath, "Caches")));

				// Once the bootstrap completes, the machine must stand in its start state.
				Assert.Equal("AgeGate", StateMachine.Instance.CurrentState.name);
			}
		}

		[Fact]
		public void AddOnFromAnotherAssemblyListedByItsNameGetsItsConfiguration()
		{
			// The first file lists this test class's full name as an add-on in AddOnManager's
			// values. The second gives that same name a system entry with enabled true.
			// IsSystemEnabled is true only if the Configurator found the add-on's entry through
			// the first file.
			string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
			string addOn = typeof(FrameworkTests).FullName;
			File.WriteAllText(Path.Combine(resources, "AddOnTestConfig.txt"), "{\"systems\":[{\"system\":\"RensaVel.CoreUnitySystems.AddOnManager\",\"enabled\":true,\"values\":{\"addOns\":[\"" + addOn + "\"]}}]}");
			File.WriteAllText(Path.Combine(resources, "defaultAddOnConfig.txt"), "{\"systems\":[{\"system\":\"" + addOn + "\",\"enabled\":true}]}");
			try
			{
				Assert.True(new Configurator("AddOnTestConfig.txt").IsSystemEnabled(typeof(FrameworkTests)));
			}
			finally
			{
				// Both files are deleted even when the assert fails, so later runs that read
				// Resources never see them.
				File.Delete(Path.Combine(resources, "AddOnTestConfig.txt"));
				File.Delete(Path.Combine(resources, "defaultAddOnConfig.txt"));
			}
		}

		[Fact]
		public void DispatcherRunsByPriorityAndStopsAtTrue()
		{
			EventDispatcher dispatcher = new EventDispatcher();
			List<string> calls = new List<string>();
			bool stop = false;
			// The listeners are registered as low, default, high, default. Dispatch runs high
			// first, then the defaults in the order they were added, then low.
			dispatcher.AddListener<StateUpdateEvent>(e => { calls.Add("low"); return false; }, EventDispatcher.Priority.LOW);
			dispatcher.AddListener<StateUpdateEvent>(e => { calls.Add("default1"); return false; });
			dispatcher.AddListener<StateUpdateEvent>(e => { calls.Add("high"); return false; }, EventDispatcher.Priority.HIGH);
			dispatcher.AddListener<StateUpdateEvent>(e => { calls.Add("default2"); return stop; });

			// DispatchEvent gives false when no listener returns true. Once default2 returns true,
			// low is never called and the dispatch gives true.
			Assert.False(dispatcher.DispatchEvent(new StateUpdateEvent()));
			Assert.Equal(new[] { "high", "default1", "default2", "low" }, calls);

			calls.Clear();
			stop = true;
			Assert.True(dispatcher.DispatchEvent(new StateUpdateEvent()));
			Assert.Equal(new[] { "high", "default1", "default2" }, calls);
		}

		[Fact]
		public void SignalRaisesExitOnOldStateThenEnterOnNewWithTheSameArgs()
		{
			// A fresh engine makes this machine, and not one left from an earlier test, the only
			// one that is stepped.
			EngineHost.Reset();
			GameObject root = new GameObject("Machine");
			StateMachine machine = root.AddComponent<StateMachine>();
			State from = new GameObject("From").AddComponent<State>();
			State to = new GameObject("To").AddComponent<State>();
			Signal signal = new GameObject("Go").AddComponent<Signal>();
			signal.EndState = to;
			machine.StartState = from;
			machine.Begin();

			List<string> calls = new List<string>();
			StateChangeArgs exitArgs = null;
			StateChangeArgs enterArgs = null;
			from.EventDispatcher.AddListener<StateExitEvent>(e => { calls.Add("exit From"); exitArgs = e.mArgs; return false; });
			to.EventDispatcher.AddListener<StateEnterEvent>(e => { calls.Add("enter To"); enterArgs = e.mArgs; return false; });
			// ActivateSignal only asks for the change: no listener runs until the next
			// EngineHost.Step.
			signal.ActivateSignal();
			Assert.Empty(calls);
			EngineHost.Step();

			Assert.Equal(new[] { "exit From", "enter To" }, calls);
			// A single StateChangeArgs instance goes to both the exit and the enter listener, and
			// it carries both the start state and the end state.
			Assert.Same(exitArgs, enterArgs);
			Assert.Same(from, enterArgs.StartState);
			Assert.Same(to, enterArgs.EndState);
			Assert.Same(to, machine.CurrentState);
		}
	}
}
