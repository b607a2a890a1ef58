/*
 * Builds Kernel instances from agent XML and checks each controller's current_state, the reporter
 * text, and the services registered with ServiceManager, both while the kernel lives and after it
 * is disposed. TestAgent appends each lifecycle call to a props string, so tests can assert the
 * exact order of initProps, start, stop and destroy, and can make any one of them throw. The other
 * tests drive ObjectManager, SessionManager and the PropsList agents through their service
 * interfaces inside a kernel's using block, because ServiceManager is static and shared.
 */
using System;
using System.Collections;
using com.belrovex.nk;
using com.belrovex.om;
using com.belrovex.props;
using Xunit;

namespace Belrovex.Tests
{
	/// <summary>Records each lifecycle call in its "calls" property; "fail_in" names a call that throws.</summary>
	public class TestAgent : Agent
	{
		/// <summary>
		/// The name is appended before the failure check, so a call that throws still shows in
		/// calls, giving strings like "initProps,start,".
		/// </summary>
		private void call(string name)
		{
			setProperty("calls", getString("calls") + name + ",");
			// Attributes of the agent element come back as props, so fail_in='start' in the XML
			// picks which step throws.
			if (getString("fail_in").Equals(name))
				throw new InvalidOperationException(name + " failed");
		}
		public override void initProps() { call("initProps"); }
		public override void start() { call("start"); }
		public override void stop() { call("stop"); }
		public override void destroy() { call("destroy"); }
	}

	public class KernelTests
	{
		/// <summary>
		/// Assembly-qualified, so the type resolves by name from the test assembly.
		/// </summary>
		const string TestAgentClass = "Belrovex.Tests.TestAgent, Belrovex.Tests";

		/// <summary>
		/// Controllers exist only for agents that could be created, so index i counts surviving
		/// agents, not XML elements.
		/// </summary>
		static Props props(Kernel k, int i)
		{
			return ((AgentControllerInterface) k.controllers[i]).Props;
		}

		[Fact]
		public void StartsEveryConfiguredAgentAndReportsABadClass()
		{
			using (Kernel k = new Kernel(
				"<agent class='com.belrovex.om.ObjectManager' name='om'/>" +
				"<agent class='com.belrovex.NoSuchAgent' name='bad'/>" +
				"<agent class='com.belrovex.om.SessionManager' name='sm'/>" +
				"<agent class='com.belrovex.props.PropsListAgent' name='db'/>" +
				"<agent class='com.belrovex.props.PropsListIteratorAgent' name='it'/>"))
			{
				// Five agents are configured, but the unloadable class gets no controller, leaving
				// four: om, sm, db and it.
				Assert.Equal(4, k.controllers.Count);
				for (int i = 0; i < 4; i++)
					Assert.Equal("running", props(k, i).getString("current_state"));
				Assert.Contains("Cannot create agent bad of class com.belrovex.NoSuchAgent", k.reporter.Text);
				Assert.NotNull(ServiceManager.getService("object_manager"));
				// The registered session_manager service and the static default are the same
				// object.
				Assert.Same(ServiceManager.getService("session_manager"), SessionManager.DefaultSessionManager);
				Assert.IsType<PropsList>(ServiceManager.getService("database"));
			}
			// Disposing the kernel removed the services its agents registered.
			Assert.Null(ServiceManager.getService("object_manager"));
		}

		[Fact]
		public void ControllerWalksTheStatesAndLeavesAFailingAgentInFailed()
		{
			using (Kernel k = new Kernel(
				"<agent class='" + TestAgentClass + "' name='a'/>" +
				"<agent class='" + TestAgentClass + "' name='b' fail_in='start'/>" +
				"<agent class='" + TestAgentClass + "' name='c'/>"))
			{
				Assert.Equal("running", props(k, 0).getString("current_state"));
				// b fails in start, yet c, configured after it, still reaches running, so one
				// failure doesn't stop the rest.
				Assert.Equal("failed", props(k, 1).getString("current_state"));
				Assert.Equal("running", props(k, 2).getString("current_state"));
				Assert.Contains("_b: Agent failed in start while starting start failed", k.reporter.Text);

				AgentControllerInterface b = (AgentControllerInterface) k.controllers[1];
				// Starting a failed controller again calls nothing: calls still holds only the
				// first initProps and start.
				b.start();
				Assert.Equal("initProps,start,", props(k, 1).getString("calls"));

				AgentControllerInterface a = (AgentControllerInterface) k.controllers[0];
				a.stop();
				Assert.Equal("stopped", props(k, 0).getString("current_state"));
				// A restart calls start without initProps, and destroy on a running agent calls
				// stop first, as the expected trace shows.
				a.start();
				a.destroy();
				Assert.Equal("destroyed", props(k, 0).getString("current_state"));
				Assert.Equal("initProps,start,stop,start,stop,destroy,", props(k, 0).getString("calls"));
			}
		}

		[Fact]
		public void InitPropsFailureLeavesTheAgentFailedAndUnstarted()
		{
			using (Kernel k = new Kernel("<agent class='" + TestAgentClass + "' name='x' fail_in='initProps'/>"))
			{
				Assert.Equal("failed", props(k, 0).getString("current_state"));
				// start is never reached once initProps has thrown.
				Assert.Equal("initProps,", props(k, 0).getString("calls"));
			}
		}

		[Fact]
		public void UnregisterRemovesANameOnlyForItsOwnObject()
		{
			// The registry is process-wide, so the test uses its own name and removes it before
			// returning.
			object first = new object();
			ServiceManager.register("svc_test", first);
			// unregister compares the object: a different object under the same name returns false
			// and leaves the entry in place.
			Assert.False(ServiceManager.unregister("svc_test", new object()));
			Assert.Same(first, NK.DefaultServiceManager.getServiceImpl("svc_test", null));
			Assert.True(ServiceManager.unregister("svc_test", first));
			Assert.Null(ServiceManager.getService("svc_test"));
		}

		[Fact]
		public void ObjectManagerCreatesGetsListsRenamesAndRemoves()
		{
			using (new Kernel("<agent class='com.belrovex.om.ObjectManager' name='om'/>"))
			{
				IObjectManager om = ObjectManager.GetDefaultObjectManager();
				ObjectID id = om.createObject(new PropsType("item"));
				// A PropsType named item yields IDs whose type carries the props_ prefix.
				Assert.Equal("props_item", id.Type);
				Props p = (Props) om.getObject(id);
				// The new Props holds its own ID in its id property.
				Assert.Equal(id.ID, p.getString("id"));
				p.setProperty("color", "red");
				// This plain ObjectType gets no object, and createObject returns null.
				Assert.Null(om.createObject(new ObjectType("plain")));

				// LIST_TYPES lists the types that hold objects; after the rename below, props_item
				// is gone from it.
				Assert.True(om.listObjects(IObjectManager_Fields.LIST_TYPES).Contains(new ObjectType("props_item")));
				Assert.Equal(new ArrayList { id }, om.listObjects(new ObjectType("props_item")));
				// PropsQuery matches on the type name plus one property value, so blue finds
				// nothing.
				Assert.Equal(new ArrayList { id }, om.listObjects(new PropsQuery("item", "color", "red")));
				Assert.Empty(om.listObjects(new PropsQuery("item", "color", "blue")));

				ObjectID renamed = new ObjectID("props_other", "X1");
				// The same Props moves to the new ID, and its id property is rewritten to X1.
				Assert.True(om.changeObjectID(id, renamed));
				Assert.Same(p, om.getObject(renamed));
				Assert.Equal("X1", p.getString("id"));
				Assert.False(om.listObjects(IObjectManager_Fields.LIST_TYPES).Contains(new ObjectType("props_item")));

				Assert.True(om.removeObject(renamed));
				// A second removal finds nothing and returns false.
				Assert.False(om.removeObject(renamed));
				Assert.Null(om.getObject(renamed));
			}
		}

		[Fact]
		public void SessionManagerCreatesReadsAndDestroysSessions()
		{
			using (new Kernel(
				"<agent class='com.belrovex.om.ObjectManager' name='om'/>" +
				"<agent class='com.belrovex.om.SessionManager' name='sm'/>"))
			{
				SessionManagerInterface sm = SessionManager.DefaultSessionManager;
				string sessionID = sm.createSession();
				Props session = sm.getSessionProps(sessionID);
				Assert.IsType<DateTime>(session.getProperty("timestamp"));
				// Sessions are stored in the object manager under the props_session type, keyed by
				// the session ID.
				Assert.Same(session, ObjectManager.GetDefaultObjectManager().getObject(new ObjectID("props_session", sessionID)));
				Assert.True(sm.destroySession(sessionID));
				Assert.Null(sm.getSessionProps(sessionID));
				Assert.False(sm.destroySession(sessionID));
			}
		}

		[Fact]
		public void SessionManagerWithoutObjectManagerFailsToStart()
		{
			// SessionManager needs the object_manager service to start; without it the agent fails
			// and no default is set.
			using (Kernel k = new Kernel("<agent class='com.belrovex.om.SessionManager' name='sm'/>"))
			{
				Assert.Equal("failed", props(k, 0).getString("current_state"));
				Assert.Null(SessionManager.DefaultSessionManager);
			}
		}

		[Fact]
		public void PropsListIteratorPrintsEachPropsOfTheDatabase()
		{
			// service_name sets the name under which the PropsList is registered.
			using (new Kernel("<agent class='com.belrovex.props.PropsListAgent' name='db' service_name='test_db'/>"))
			{
				PropsList list = (PropsList) ServiceManager.getService("test_db");
				list.createProps().setProperty("color", "red");
				list.createProps().setProperty("color", "blue");
				// The iterator finds the list through database_name in the shared registry, and
				// its output is already in the reporter when the constructor returns.
				using (Kernel k = new Kernel("<agent class='com.belrovex.props.PropsListIteratorAgent' name='it' database_name='test_db'/>"))
				{
					string text = k.reporter.Text;
					Assert.Contains("Processing item 2 of 2", text);
					Assert.Contains("color=red", text);
					Assert.Contains("color=blue", text);
				}
			}
		}
	}
}
