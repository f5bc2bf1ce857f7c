/*
 * Holds pending sync requests in a priority queue. Push wraps a request id and its objects in
 * SyncArguments and enqueues it with SyncArgumentsEvaluator. The evaluator ranks storage
 * preparation at -2, section resolution at -1, storage saving and the sync update at 100, and
 * object edits by the GREX rank of their host or file object. Pop hands back the next request, or
 * null from Lock until Unlock.
 */
using ADVANCEEXCHANGEMODELLib16;
using BIMConnect;
using BIMConnect.Utils;

namespace BIMConnectSync
{

    // queue
    public class RequestManager : PriorityQueue<double, SyncArguments>
    {
		public RequestManager()
			: base ()
		{
			_isLock = false;
			_syncEvaluator = new SyncArgumentsEvaluator();
		}

		public void Lock()
		{
			_isLock = true;
		}

		public void Unlock()
		{
			_isLock = false;
		}

        /// <summary>
        /// Declared with new, so it hides the base Pop: only calls made through a RequestManager
        /// reference see the lock.
        /// </summary>
        public new SyncArguments Pop() 
        {
			// While locked nothing is dequeued, so pending requests keep their place.
			return _isLock ? null : base.Dequeue();
		}

		public void Push(RequestId id, object hostObject = null, object fileObject = null, object attributes = null)
		{
			SyncArguments args = new SyncArguments
			{
				Id = id,
				HostObject = hostObject,
				FileObject = fileObject,
				Attributes = attributes
			};
			Enqueue(args, _syncEvaluator);
		}

		/// <summary>
		/// Fills only Elements, the field OnIdling passes on for Resolve requests.
		/// </summary>
		public void Push(RequestId id, object[] elems)
		{
			SyncArguments args = new SyncArguments
			{
				Id = id,
				Elements = elems
			};
			Enqueue(args, _syncEvaluator);
		}

        // members
        #region "Members"
		private bool _isLock;
		private SyncArgumentsEvaluator _syncEvaluator;
        #endregion
    }

	public class SyncArgumentsEvaluator : IPriorityEvaluator<double, SyncArguments>
	{
		public SyncArgumentsEvaluator()
		{
			_grexEvaluator = new GREXObjectEvaluator();
		}
		public double GetPriority(SyncArguments item)
		{
			double rank = 0.0;
			switch (item.Id)
			{
				case RequestId.PrepareStorage:
					rank = -2; // before any modifications
					break;
				case RequestId.Resolve:
					rank = -1;
					break;
				case RequestId.SaveStorage:
					rank = 100;
					break;
				case RequestId.SyncUpdate:
					rank = 100; // last task after all modifications
					break;
				default:
					// The host object takes precedence over the file object; a request with
					// neither keeps rank 0.
					if (null != item.HostObject)
					{
						rank = _grexEvaluator.GetPriority(item.HostObject as IGREXObject);
					}
					else if (null != item.FileObject)
					{
						rank = _grexEvaluator.GetPriority(item.FileObject as IGREXObject);
					}
					break;
			}
			return rank;
		}
        #region "Members"
		private GREXObjectEvaluator _grexEvaluator;
        #endregion
    }

	public class SyncArguments
	{
		public SyncArguments() {
			this.HostObject = null;
			this.FileObject = null;
			this.Attributes = null;
			this.Id = RequestId.None;
			this.Elements = null;
		}

		public object HostObject
		{
			get;
			set;
		}

		public object FileObject
		{
			get;
			set;
		}

		public object Attributes
		{
			get;
			set;
		}

		public RequestId Id
		{
			get;
			set;
		}

		public object[] Elements
		{
			get;
			set;
		}
	}
}
