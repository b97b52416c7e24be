/*
 * Forces quality level 1 at Start, then measures the average frame rate over windows of
 * TestDuration seconds. After SequentialFailsToDegrade windows in a row below MinFramerate, it
 * sheds cost in steps: first blur, then disco, and from the third step on it drops to quality
 * level 0 and, if set, disables itself. Any window at or above the limit resets the run of
 * failures.
 */
using UnityEngine;

public class PerformanceMonitor : MonoBehaviour
{
	public float MinFramerate = 40f;
	public float TestDuration = 0.5f;
	public int SequentialFailsToDegrade = 2;
	public bool DisableOnDegrade = true;
	
	private int m_FrameCount = 0;
	private float m_StartTimestamp;
	private int m_SequentialFails;
	private int m_FailCount;
	
	// Use this for initialization
	void Start ()
	{
		Debug.Log("starting quality level:" + QualitySettings.GetQualityLevel());
		QualitySettings.SetQualityLevel(1, true);
		_start();
	}

	// Update is called once per frame
	void Update ()
	{
		m_FrameCount++;
		float elapsed = Time.timeSinceLevelLoad - m_StartTimestamp;
		
		if (elapsed >= TestDuration)
		{
			// For example, 18 frames in 0.5 s gives 36 fps, which fails against the default of 40.
			float fps = m_FrameCount / elapsed;
			
			if (fps < MinFramerate)
			{
				m_SequentialFails++;
				if (m_SequentialFails >= SequentialFailsToDegrade)
				{
					if (m_FailCount == 0)
					{
						//shed the blur first... hopefully we don't need anything else!!
						GameLogicManager.Instance.UseBlur = false;
					}
					else if (m_FailCount == 1)
					{
						GameLogicManager.Instance.UseDisco = false;	
					}
					else if (m_FailCount > 1)
					{
						QualitySettings.SetQualityLevel(0, true);
						if (DisableOnDegrade) {
							this.enabled = false;
						}
					}
					
					m_FrameCount = 0;
					m_StartTimestamp = Time.timeSinceLevelLoad;
					m_SequentialFails = 0;
					// m_FailCount picks the next step; with DisableOnDegrade off, each later
					// degrade sets quality 0 again.
					m_FailCount++;
				}
			}
			else
			{
				m_SequentialFails = 0;
			}
			
			_start();
		}
	}
	
	private void _start()
	{
		m_StartTimestamp = Time.timeSinceLevelLoad;
		m_FrameCount = 0;
	}
}
