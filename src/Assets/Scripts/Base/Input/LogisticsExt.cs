/*
 * Null-tolerant checks and an accessor used by the job manager: a segment is available when it is
 * unreserved, and a job when its item exists and passes the reservation check.
 */
using System.Linq;
using JetBrains.Annotations;

public static class LogisticsExt {
	public static bool SegmentAvailable([CanBeNull] LogisticsJobSegment s) {
		return s != null && !s.reserved;
	}

	public static bool JobAvailable([CanBeNull] LogisticsJob j) {
		return j != null && j.item != null && ExtGameObjectReservation.Available(j.item);
	}

	[CanBeNull]
	public static LogisticsJobSegment NextSegment([CanBeNull] LogisticsJob j) {
		if (j == null) {
			return null;
		}

		return j.elements.FirstOrDefault();
	}
}
