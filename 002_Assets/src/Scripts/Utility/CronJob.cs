using System;
using UnityEngine;

namespace Utility
{
	// Runs an action at a time of day, once or every day, checked on each frame by an object of its own.
	public class CronJob : MonoBehaviour
	{
		public enum Interval
		{
			Day,
			Once
		}

		private Interval m_Interval;
		private DateTime m_NextRun;
		private Action m_Action;

		/// <summary>
		/// A job that runs the action at the time (a daily job whose time has passed today first runs tomorrow);
		/// a persistent job lives on when another scene is loaded.
		/// </summary>
		public static CronJob Create(Interval interval, DateTime time, Action action, bool persistent)
		{
			GameObject gameObject = new GameObject(nameof(CronJob));
			if (persistent)
			{
				DontDestroyOnLoad(gameObject);
			}

			CronJob job = gameObject.AddComponent<CronJob>();
			job.m_Interval = interval;
			job.m_NextRun = time;
			job.m_Action = action;

			if (interval == Interval.Day)
			{
				job.SkipPastDays();
			}

			return job;
		}

		public void Release()
		{
			m_Action = null;
			Destroy(gameObject);
		}

		private void SkipPastDays()
		{
			while (m_NextRun <= DateTime.Now)
			{
				m_NextRun = m_NextRun.AddDays(1);
			}
		}

		private void Update()
		{
			if (m_Action == null || DateTime.Now < m_NextRun)
			{
				return;
			}

			Action action = m_Action;
			if (m_Interval == Interval.Once)
			{
				Release();
			}
			else
			{
				SkipPastDays();
			}

			action();
		}
	}
}
