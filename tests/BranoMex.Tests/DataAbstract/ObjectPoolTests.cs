using System.Threading;
using BranoMex.Common;
using BranoMex.Common.Pooling;
using Xunit;

namespace BranoMex.Tests.DataAbstract
{
  public class ObjectPoolTests
  {
    class Item { }

    [Fact]
    public void PoolHandsOutTakesBackAndRaisesWhenFull()
    {
      // The arguments are the behavior, an initial size of 0 and a maximum of 2.
      var pool = new ObjectPool<Item>(PoolBehavior.RaiseError, 0, 2);
      var first = pool.AcquireInstance();
      var second = pool.AcquireInstance();
      Assert.NotSame(first, second);
      Assert.Equal(2, pool.PoolSize);
      var error = Assert.Throws<ROException>(() => pool.AcquireInstance());
      Assert.Equal("All server objects are acquired. Maximum pool size reached.", error.Message);

      pool.ReleaseInstance(second);
      // A released instance is handed out again instead of a new one being made.
      Assert.Same(second, pool.AcquireInstance());
      Assert.Equal(2, pool.AcquiredInstancesCount);
    }

    [Fact]
    public void WaitingPoolGetsReleasedInstanceOrTimesOut()
    {
      // The last argument is the wait timeout; this acquire waits for it and then throws.
      var pool = new CustomObjectPool<Item>(() => new Item(), PoolBehavior.Wait, 0, 1, 200);
      var only = pool.AcquireInstance();
      Assert.Throws<ROException>(() => pool.AcquireInstance());

      // The timeout is raised so the release after 100 ms lands inside the wait.
      pool.WaitTimeOut = 5000;
      var releaser = new Thread(() => { Thread.Sleep(100); pool.ReleaseInstance(only); });
      releaser.Start();
      Assert.Same(only, pool.AcquireInstance());
      releaser.Join();
    }

    [Fact]
    public void IgnoringPoolReturnsNullAndResizeGrowsMaximum()
    {
      var pool = new ObjectPool<Item>(PoolBehavior.IgnoreAndReturn, 1, 1);
      Assert.NotNull(pool.AcquireInstance());
      Assert.Null(pool.AcquireInstance());
      // The form with false throws. The one-argument form grows the maximum to 3 and returns it.
      Assert.Throws<ROException>(() => pool.Resize(3, false));
      Assert.Equal(3, pool.Resize(3));
      Assert.Equal(3, pool.MaxPoolSize);
      Assert.NotNull(pool.AcquireInstance());
    }

    [Fact]
    public void PoolWithoutMaximumStaysUnlimitedPastItsInitialSize()
    {
      var pool = new ObjectPool<Item>(PoolBehavior.RaiseError, 1);
      // Without a maximum the pool reports -1 and keeps growing past its initial size of 1.
      Assert.Equal(-1, pool.MaxPoolSize);
      Assert.NotNull(pool.AcquireInstance());
      Assert.NotNull(pool.AcquireInstance());
      Assert.Equal(2, pool.PoolSize);
    }

    [Fact]
    public void CustomPoolFillsItsInitialSizeFromTheFactory()
    {
      var pool = new CustomObjectPool<Item>(() => new Item(), PoolBehavior.RaiseError, 2, 2);
      // The initial size is filled from the factory up front, so both instances are free before
      // any acquire.
      Assert.Equal(2, pool.NonAcquiredInstancesCount);
      Assert.NotNull(pool.AcquireInstance());
      Assert.NotNull(pool.AcquireInstance());
    }
  }
}
