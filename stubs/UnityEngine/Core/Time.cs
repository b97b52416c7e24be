// Stand-in for UnityEngine.Time: game time advanced by EngineHost one fixed step per frame (repeatable,
// not the wall clock).
namespace UnityEngine
{
	public static class Time
	{
		internal static int s_FrameCount;
		internal static double s_Time;
		internal static double s_Unscaled;
		internal static double s_LevelLoadTime;
		internal static float s_DeltaTime;
		internal static bool s_InFixedStep;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;

		/// <summary>Advances the clocks by one frame of EngineHost.FixedStep.</summary>
		internal static void BeginFrame()
		{
			s_FrameCount++;
			s_DeltaTime = EngineHost.FixedStep * s_TimeScale;
			s_Time += s_DeltaTime;
			s_Unscaled += EngineHost.FixedStep;
		}

		internal static void Reset()
		{
			s_FrameCount = 0;
			s_Time = 0;
			s_Unscaled = 0;
			s_LevelLoadTime = 0;
			s_DeltaTime = 0f;
			s_InFixedStep = false;
			s_TimeScale = 1f;
			s_FixedDeltaTime = 0.02f;
		}

		/// <summary>Seconds of this frame, scaled; in FixedUpdate the fixed step.</summary>
		public static float deltaTime
		{
			get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
		}

		public static float time
		{
			get { return (float)s_Time; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)(s_Time - s_LevelLoadTime); }
		}

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = value; }
		}
	}
}
