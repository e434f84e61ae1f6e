using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace BranoMex.Common.Pooling
{
	/// <summary>
	/// Receives the live list of idle instances while the pool mutex is held, so changes to it show
	/// up in the pool.
	/// </summary>
	public delegate void ExposeNonAcquiredInstancesDelegate<TItem>(LinkedList<TItem> instances) where TItem : class;

	public delegate TItem CreateInstanceEventHandler<TItem>() where TItem : class;

	/// <summary>
	/// Keeps idle instances in a linked list and counts acquired ones separately, so the pool size
	/// is idle count plus acquired count. A max size of -1 or less means no upper limit.
	/// </summary>
	public abstract class BaseObjectPool<TItem> : IObjectPool<TItem>, IDisposable, IEnumerable, IEnumerator
		where TItem : class
	{
		private LinkedList<TItem> fInstances = new LinkedList<TItem>();
		private object fMutex = new Object();
		/// <summary>
		/// Auto-reset, so each release wakes at most one waiting acquirer, which then retries from
		/// the top of its loop.
		/// </summary>
		private AutoResetEvent fInstanceReleasedEvent = new AutoResetEvent(false);
		private int fAcquiredInstancesCount;
		private int fMaxPoolSize = -1;
		private PoolBehavior fBehavior;
		private int fWaitTimeOut = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseObjectPool&lt;TItem&gt;"/> class.
		/// </summary>
		/// <param name="aBehavior">A behavior.</param>
		/// <param name="anInitialSize">An initial size.</param>
		/// <param name="aMaxSize">A max size.</param>
		/// <param name="aWaitTimeOut">A wait time out.</param>
		public BaseObjectPool(PoolBehavior aBehavior = PoolBehavior.Wait, int anInitialSize = 0, int aMaxSize = -1, int aWaitTimeOut = -1)
		{
			// Assigned raw here, without the MaxPoolSize setter. A zero passed in therefore stays
			// zero instead of becoming -1.
			fMaxPoolSize = aMaxSize;
			fWaitTimeOut = aWaitTimeOut;
			fBehavior = aBehavior;
			InitializePool();

			// If the initial size is greater than a positive max, the max is raised to the
			// initial size. A pool with no max stays unlimited.
			Resize(anInitialSize, true);
		}

		/// <summary>
		/// </summary>
		protected abstract TItem OnCreateInstance();

		#region IObjectPool Members

		/// <summary>
		/// Gets the size of the pool.
		/// </summary>
		/// <value>The size of the pool.</value>
		private int GetPoolSize()
		{
			// Reads the list count without taking the mutex. Callers that need a consistent value
			// already hold it.
			return fInstances.Count + fAcquiredInstancesCount;
		}

		/// <summary>
		/// Sets the max size of the pool.
		/// </summary>
		/// <param name="aValue">A value.</param>
		private void SetMaxPoolSize(int aValue)
		{
			// Zero and negative values both mean unlimited and are stored as -1.
			if (aValue > 0)
				fMaxPoolSize = aValue;
			else
				fMaxPoolSize = -1;
		}

		/// <summary>
		/// Gets the non acquired instances count.
		/// </summary>
		/// <value>The non acquired instances count.</value>
		private int GetNonAcquiredInstancesCount()
		{
			lock (fMutex)
			{
				return fInstances.Count;
			}
		}

		/// <summary>
		/// </summary>
		protected void Dispose()
		{
			FinalizePool();
		}

		void IDisposable.Dispose()
		{
			Dispose();
		}

		protected System.Collections.IEnumerator GetEnumerator()
		{
			return fInstances.GetEnumerator();
		}

		/// <summary>
		/// </summary>
		protected virtual void InitializePool()
		{
		}

		/// <summary>
		/// </summary>
		protected virtual void FinalizePool()
		{
		}

		#endregion

		/// <summary>
		/// Resizes the pool to the specified size.
		/// </summary>
		/// <param name="aNewSize">A new size.</param>
		/// <param name="ResetMaxPoolSize">if set to <c>true</c> [reset max pool size].</param>
		/// <returns>System.Int32.</returns>
		public int Resize(int aNewSize, bool ResetMaxPoolSize = true)
		{
			lock (this)
			{
				// Sizes are compared against the max only when it is positive, since zero or less
				// means unlimited.
				if (fMaxPoolSize > 0 && aNewSize > fMaxPoolSize)
					if (!ResetMaxPoolSize)
						throw new ROException(BranoMex.DataAbstract.Properties.Resources.err_TooManyElementsInPool, fMaxPoolSize);
					else
						MaxPoolSize = aNewSize;
				var oldSize = PoolSize;
				// Shrinking removes only idle instances. If enough instances are acquired, the
				// returned size can stay above the size that was asked for.
				if (aNewSize != oldSize)
					lock (fMutex)
					{
						if (aNewSize > oldSize)
						{
							// if we're increasing pool size, add the needed number of new objects
							for (int j = oldSize; j < aNewSize; j++)
								fInstances.AddLast(OnCreateInstance());
						}
						else
							// if we're decreasing pool size, remove the needed number of objects
							while (PoolSize > aNewSize && fInstances.Count > 0)
								fInstances.RemoveLast();
					}
				return PoolSize;
			}
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			// Uses the default reset flag, so a pool whose max is -1 ends up with a max of -1,
			// since zero is stored as unlimited.
			Resize(0);
		}

		/// <summary>
		/// Acquires an instance from the pool.
		/// </summary>
		/// <returns>The instance acquired from the pool.</returns>
		public TItem AcquireInstance()
		{
			TItem result = null;

			// Loops because after a wake-up another thread may already have taken the released
			// instance.
			while (result == null)
			{
				bool mustWait = false;
				// The idle check, the size check and the count increment share one lock. Two
				// threads therefore cannot both create the last instance allowed under the max.
				lock (fMutex)
				{
					// if we have non-acquired instances, retrieve them
					if (NonAcquiredInstancesCount > 0)
					{
						result = fInstances.First.Value;
						fInstances.RemoveFirst();
					}
					// if we dont, and the pool is not full, create a new one
					else if (MaxPoolSize <= 0 || PoolSize < MaxPoolSize)
						result = OnCreateInstance();
					// if we dont' and the pool is full, handle the pool failure appropriately
					else
					{
						switch (fBehavior)
						{
							case PoolBehavior.RaiseError:
								throw new ROException(BranoMex.DataAbstract.Properties.Resources.err_AllPoolObjectsAcquired);
							// Returns null to the caller instead of an instance.
							case PoolBehavior.IgnoreAndReturn:
								// if we're ignoring, simply return now
								return result;
							case PoolBehavior.Wait:
							// PoolBehavior.Wait doesn't need any special handling besides the ELSE clause below
							// which waits!
							default:
								// Leaves the result null, so the checks below decide whether to
								// wait or throw.
								break;
						}
					}

					// if an instance of the object was acquired
					if (result != null)
						Interlocked.Increment(ref fAcquiredInstancesCount);
					// if nothing was acquired and we need to wait, wait
					else if (fBehavior == PoolBehavior.Wait && AcquiredInstancesCount > 0)
						mustWait = true;
					else
						throw new ROException(BranoMex.DataAbstract.Properties.Resources.err_AcquireInstanceFailed);
				}

				// if we time out, raise an exception
				if (mustWait && !fInstanceReleasedEvent.WaitOne(fWaitTimeOut, false))
					throw new ROException(BranoMex.DataAbstract.Properties.Resources.err_PoolTimeout);
			}

			return result;
		}

		/// <summary>
		/// Releases the specified item to the pool.
		/// </summary>
		/// <param name="anItem">An item.</param>
		public void ReleaseInstance(TItem anItem)
		{
			lock (fMutex)
			{

				// Added at the front, so the most recently released instance is the next one
				// handed out.
				fInstances.AddFirst(anItem);
				Interlocked.Decrement(ref fAcquiredInstancesCount);
			}
			// Signalled after the lock is released, so the woken acquirer does not block straight
			// away on the mutex.
			fInstanceReleasedEvent.Set();
		}

		/// <summary>
		/// Exposes the non acquired instances to the specified delegate.
		/// </summary>
		/// <param name="aDelegate">A delegate.</param>
		public void ExposeNonAcquiredInstances(ExposeNonAcquiredInstancesDelegate<TItem> aDelegate)
		{
			lock (fMutex)
			{
				if (aDelegate != null)
					aDelegate(fInstances);
			}
		}

		#region Properties

		/// <summary>
		/// </summary>
		protected LinkedList<TItem> Instances { get { return fInstances; } }


		public PoolBehavior Behavior { get { return fBehavior; } set { fBehavior = value; } }

		/// <summary>
		/// Gets the size of the pool.
		/// </summary>
		/// <value>The size of the pool.</value>
		public int PoolSize { get {	return GetPoolSize(); } }

		/// <summary>
		/// Gets or sets the max size of the pool.
		/// </summary>
		/// <value>The max size of the pool.</value>
		public int MaxPoolSize { get { return fMaxPoolSize; } set { SetMaxPoolSize(value); } }

		/// <summary>
		/// Gets the non acquired instances count.
		/// </summary>
		/// <value>The non acquired instances count.</value>
		public int NonAcquiredInstancesCount { get { return GetNonAcquiredInstancesCount(); } }

		/// <summary>
		/// Gets the acquired instances count.
		/// </summary>
		/// <value>The acquired instances count.</value>
		public int AcquiredInstancesCount { get { return fAcquiredInstancesCount; } }

		/// <summary>
		/// Gets or sets the wait time out.
		/// </summary>
		/// <value>The wait time out.</value>
		public int WaitTimeOut { get { return fWaitTimeOut; } set { fWaitTimeOut = value; } }

		#endregion

		#region IEnumerator Members

		bool IEnumerator.MoveNext()
		{
			// Enumeration goes straight to the underlying list, with no lock held and no snapshot
			// taken.
			return (Instances as IEnumerator).MoveNext();
		}

		object IEnumerator.Current
		{
			get { return (Instances as IEnumerator).Current; }
		}

		void IEnumerator.Reset()
		{
			(Instances as IEnumerator).Reset();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}

	/// <summary>
	/// Class ObjectPool
	/// </summary>
	public class ObjectPool<TItem> : BaseObjectPool<TItem>, ITypedObjectPool<TItem>
		where TItem : class, new()
	{
		/// <summary>
		/// </summary>
		protected override TItem OnCreateInstance()
		{
			var Result = default(TItem);
			// For a reference type the default is always null, so this branch always runs.
			if (Result == null)
				Result = new TItem();
			return Result;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectPool`TItem"/> class.
		/// </summary>
		/// <param name="aMaxSize">A max size.</param>
		/// <param name="aWaitTimeOut">A wait time out.</param>
		public ObjectPool(PoolBehavior aBehavior = PoolBehavior.Wait, int anInitialSize = 0, int aMaxSize = -1, int aWaitTimeOut = -1) :
			base(aBehavior, anInitialSize, aMaxSize, aWaitTimeOut) { }

		/// <summary>
		/// Gets Type of the object.
		/// </summary>
		protected Type GetObjectType()
		{
			return typeof(TItem);
		}

		#region Properties

		/// <summary>
		/// Gets Type of the object.
		/// </summary>
		public Type ObjectType { get { return GetObjectType(); } }

		#endregion

	}

	/// <summary>
	/// Class CustomObjectPool
	/// </summary>
	public class CustomObjectPool<TItem> : BaseObjectPool<TItem>
		where TItem : class
	{
		/// <summary>
		/// Holds a single factory. Adding a handler replaces the previous one instead of combining
		/// with it.
		/// </summary>
		private CreateInstanceEventHandler<TItem> fCreateInstance = null;

		public event CreateInstanceEventHandler<TItem> CreateInstance
		{
			add { AddCreateInstance(value); }
			remove { RemoveCreateInstance(value); }
		}

		/// <summary>
		/// </summary>
		protected override TItem OnCreateInstance()
		{
			var Result = default(TItem);
			// check to see whether the add was overriden
			if (fCreateInstance != null)
				Result = fCreateInstance();
			// Returns null when no factory is set. Resize then stores null items, and an acquire
			// with no idle items loops or throws.
			return Result;
		}

		/// <summary>
		/// Adds the create instance.
		/// </summary>
		protected void AddCreateInstance(CreateInstanceEventHandler<TItem> Value)
		{
			fCreateInstance = Value;
		}

		/// <summary>
		/// Removes the create instance.
		/// </summary>
		protected void RemoveCreateInstance(CreateInstanceEventHandler<TItem> Value)
		{
			// Clears whatever factory is set, regardless of which handler is passed in.
			fCreateInstance = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomObjectPool`TItem"/> class.
		/// </summary>
		/// <param name="aCreateInstanceEventHandler">A create instance event handler.</param>
		/// <param name="aMaxSize">A max size.</param>
		/// <param name="aWaitTimeOut">A wait time out.</param>
		public CustomObjectPool(CreateInstanceEventHandler<TItem> aCreateInstanceEventHandler, PoolBehavior aBehavior = PoolBehavior.Wait, int anInitialSize = 0, int aMaxSize = -1, int aWaitTimeOut = -1) :
			base(aBehavior, 0, aMaxSize, aWaitTimeOut)
		{
			// Set only after the base constructor has run, so the initial size is filled here
			// once this factory exists.
			fCreateInstance = aCreateInstanceEventHandler;
			Resize(anInitialSize, true);
		}
	}
}
