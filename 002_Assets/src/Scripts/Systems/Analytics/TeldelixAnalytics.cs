// Stands in for the Teldelix analytics service, which is not rebuilt: it keeps in memory what the app tells it
// (features used, aircraft moved in a facility) and sends nothing anywhere.
using System.Collections.Generic;

namespace Systems.Analytics
{
	public static class TeldelixAnalytics
	{
		public enum Feature
		{
			CAD,
			TruTow,
			Timeline
		}

		// A selection of an entity in a facility, and how often it was moved while selected.
		private class FacilityMovement
		{
			public uint facilityID;
			public int moves;
		}

		private static readonly Dictionary<Feature, int> m_FeatureUses = new Dictionary<Feature, int>();
		private static readonly List<FacilityMovement> m_FacilityMovements = new List<FacilityMovement>();
		private static FacilityMovement m_CurrentMovement;

		public static void TrackUsedFeature(Feature feature, int count = 1)
		{
			m_FeatureUses.TryGetValue(feature, out int uses);
			m_FeatureUses[feature] = uses + count;
		}

		public static void BeginTrackFacilityMovement(uint facilityID)
		{
			m_CurrentMovement = new FacilityMovement { facilityID = facilityID };
			m_FacilityMovements.Add(m_CurrentMovement);
		}

		public static void TrackFacilityMovement()
		{
			if (m_CurrentMovement != null)
			{
				m_CurrentMovement.moves++;
			}
		}

		public static void EndTrackFacilityMovement()
		{
			m_CurrentMovement = null;
		}

		/// <summary>
		/// There is no service to send to: what was tracked stays here.
		/// </summary>
		public static void SendPendingRequests()
		{
		}
	}
}
