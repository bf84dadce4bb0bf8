// Replacement for the studio's framework (Drakkar): state machines and their controllers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drakkar
{
	public enum SM_MACHINE_EVENT { FIRST_BOOT, SM_START = FIRST_BOOT, SM_UPDATE }

	public enum SM_STATE_EVENT { ON_ENTER, SM_STATE_START = ON_ENTER, SM_STATE_UPDATE, SM_STATE_TIMER_X }

	public abstract class StateMachine : MonoBehaviour
	{
		/// <summary>Raised on every state change: machine, from, to (not for the initial state at boot).</summary>
		public static event Action<StateMachine, byte, byte> StateChanged;

		class State
		{
			public Action Enter, Update, Timer;
			public Action[] Msgs = new Action[0];
			public Dictionary<string, Action> NamedMsgs = new Dictionary<string, Action>();
		}

		class Timer
		{
			public float Left;
			public int Born;
			public Action Call;
		}

		State[] states = new State[0];
		State editing;
		Action boot, update;
		byte current;
		bool booted;
		int changes;
		readonly List<Timer> timers = new List<Timer>();
		State_Controller controller;

		public byte CurrentState { get { return current; } }

		public State_Controller sc
		{
			get
			{
				if (!controller)
					controller = GetComponent<State_Controller>();
				return controller;
			}
		}

		protected abstract void Setup_States();

		protected void Init_StateMachine(byte count, byte initial)
		{
			states = new State[count];
			for (int i = 0; i < count; i++)
				states[i] = new State();
			current = initial;
			editing = null;
			booted = false;
			timers.Clear();
			Setup_States();
		}

		protected void Set_Event(SM_MACHINE_EVENT ev, Action call)
		{
			if (ev == SM_MACHINE_EVENT.FIRST_BOOT)
				boot = call;
			else
				update = call;
		}

		protected void Edit_State(byte state)
		{
			editing = states[state];
		}

		protected void Set_State_Event(SM_STATE_EVENT ev, Action call)
		{
			switch (ev)
			{
				case SM_STATE_EVENT.ON_ENTER: editing.Enter = call; break;
				case SM_STATE_EVENT.SM_STATE_UPDATE: editing.Update = call; break;
				case SM_STATE_EVENT.SM_STATE_TIMER_X: editing.Timer = call; break;
			}
		}

		protected void Set_State_Msg_Num(int count)
		{
			Array.Resize(ref editing.Msgs, count);
		}

		protected void Register_State_Msg(byte id, Action call)
		{
			if (id >= editing.Msgs.Length)
				Array.Resize(ref editing.Msgs, id + 1);
			editing.Msgs[id] = call;
		}

		protected void Register_State_Msg(string msg, Action call)
		{
			editing.NamedMsgs[msg] = call;
		}

		protected void Start()
		{
			if (booted || states.Length == 0)
				return;
			booted = true;
			if (boot != null)
				boot();
			Enter(current);
		}

		protected void Update()
		{
			if (!booted)
				return;
			if (update != null)
				update();
			State s = states[current];
			if (s.Update != null)
				s.Update();
			TickTimers(Time.deltaTime);
		}

		void TickTimers(float dt)
		{
			if (timers.Count == 0)
				return;
			int stamp = changes;
			foreach (Timer t in timers)
				if (t.Born != Time.frameCount)
					t.Left -= dt;
			for (int i = 0; i < timers.Count;)
			{
				Timer t = timers[i];
				if (t.Left > 0 || t.Born == Time.frameCount)
				{
					i++;
					continue;
				}
				timers.RemoveAt(i);
				if (t.Call != null)
					t.Call();
				if (stamp != changes)
					return;
			}
		}

		void Enter(byte state)
		{
			changes++;
			timers.Clear();
			current = state;
			if (states[state].Enter != null)
				states[state].Enter();
		}

		public void Change_State(byte state)
		{
			if (booted && state == current)
				return;
			Force_Change_State(state);
		}

		public void Force_Change_State(byte state)
		{
			if (state >= states.Length)
				return;
			if (!booted)
			{
				current = state;
				return;
			}
			byte from = current;
			current = state;
			if (StateChanged != null)
				StateChanged(this, from, state);
			Enter(state);
		}

		public void Set_Timer(float seconds)
		{
			State s = states[current];
			AddTimer(seconds, () => { if (s.Timer != null) s.Timer(); });
		}

		public void Set_Timer(float seconds, Action call)
		{
			AddTimer(seconds, call);
		}

		public void Set_Timer_ChangeState(float seconds, byte state)
		{
			AddTimer(seconds, () => Change_State(state));
		}

		void AddTimer(float seconds, Action call)
		{
			timers.Add(new Timer { Left = seconds, Born = Time.frameCount, Call = call });
		}

		public void Get_Msg(byte id)
		{
			if (!booted)
				return;
			Action[] msgs = states[current].Msgs;
			if (id < msgs.Length && msgs[id] != null)
				msgs[id]();
		}

		public void Get_Msg(string msg)
		{
			Action call;
			if (booted && msg != null && states[current].NamedMsgs.TryGetValue(msg, out call) && call != null)
				call();
		}
	}

	public class State_Controller : MonoBehaviour
	{
		Transform cachedTransform;
		GameObject cachedObject;
		Skin_Manager skin;
		Animation anim;
		StateMachine machine;
		bool skinLooked, animLooked;

		public Transform _transform { get { if (!cachedTransform) cachedTransform = transform; return cachedTransform; } }
		public GameObject _gameObject { get { if (!cachedObject) cachedObject = gameObject; return cachedObject; } }

		public Skin_Manager _skin
		{
			get
			{
				if (!skinLooked) { skin = GetComponent<Skin_Manager>(); skinLooked = true; }
				return skin;
			}
		}

		public Animation _animation
		{
			get
			{
				if (!animLooked) { anim = GetComponent<Animation>(); animLooked = true; }
				return anim;
			}
		}

		public StateMachine State_Machine
		{
			get
			{
				if (!machine)
					machine = GetComponent<StateMachine>();
				return machine;
			}
		}

		protected void Awake()
		{
			cachedTransform = transform;
			cachedObject = gameObject;
			skin = GetComponent<Skin_Manager>();
			anim = GetComponent<Animation>();
			skinLooked = animLooked = true;
		}

		public void Change_State(byte state)
		{
			State_Machine.Change_State(state);
		}

		public void Get_Msg(byte id, State_Controller sender)
		{
			State_Machine.Get_Msg(id);
		}

		public void Get_Msg(string msg, State_Controller sender)
		{
			State_Machine.Get_Msg(msg);
		}
	}
}
