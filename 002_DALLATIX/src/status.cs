using System.Collections.Generic;

namespace DALLATIX {
	class Status {
		public int sourceID;
		public string msg;
		public bool loginFailure;
	}

	/// <summary>
	/// preserve information about federator status messages. this is
	/// needed because X1C can crash on such messages, and cannot wait
	/// to do all of its work until the status message comes back..
	/// </summary>
	public class FederatorStatus {
		static Queue<Status> statusQueue = null;

		public static void Post(int sourceID, string msg, bool loginFailure) {
			// IDs of 0, or with the top bit set, are dropped.
			if ((sourceID == 0) || ((sourceID & 0x80000000) != 0))
				return; // BELDAFEN sends same message multiple times, but with msg=null and sourceID=0..

			// A login failure is passed on as a negated ID, so the handler sees the sign.
			if (loginFailure)
				sourceID = -sourceID;

			Status status = new Status();
			status.sourceID = sourceID;
			status.msg = msg;
			status.loginFailure = loginFailure;

			if (statusQueue == null)
				statusQueue = new Queue<Status>();

			statusQueue.Enqueue(status);
		}

		/// <summary>
		/// Drains the queue in posting order on the calling thread. Messages posted during the
		/// drain are handled in the same loop.
		/// </summary>
		public static void Update() {
			if (statusQueue != null)
				while (statusQueue.Count > 0) {
					Status s = statusQueue.Dequeue();
					ToLogic.HandleFederatorStatusMessage(s.msg, s.sourceID);
				}
		}
	}
}
