/*
 * Supplies a current time that code can override per thread. Creating a DateTimeProviderContext
 * pushes a fixed time onto a thread-local stack, and Now returns the newest one until that context
 * is disposed. When the thread has no context, Now falls back to DateTime.Now.
 */
namespace ClientNetworking.Util
{
  using System;
  using System.Collections;
  using System.Threading;
            
  public static partial class Utils
  {
    public static class DateTimeProvider
    {
      public static DateTime Now
      {
        get
        {
          return Utils.DateTimeProviderContext.Current == null ? DateTime.Now : Utils.DateTimeProviderContext.Current.ContextDateTimeNow;
        }
      }
      /// <summary>
      /// UtcNow and Today both derive from Now, so an active context shifts them too.
      /// </summary>
      public static DateTime UtcNow { get { return Now.ToUniversalTime(); } }
      public static DateTime Today { get { return Now.Date; } }
    }
    public sealed class DateTimeProviderContext : IDisposable
    {
      /// <summary>
      /// Each thread gets its own stack, so a context on one thread never changes Now on another.
      /// </summary>
      private static readonly ThreadLocal<Stack> ThreadScopeStack
        = new ThreadLocal<Stack>(()=>new Stack());

      internal DateTime ContextDateTimeNow;

      public static Utils.DateTimeProviderContext Current
      {
        get
        {
          if (ThreadScopeStack.Value.Count == 0) { return null; }
          else return ThreadScopeStack.Value.Peek() as Utils.DateTimeProviderContext;
        }
      }

      public DateTimeProviderContext(DateTime contextDateTimeNow)
      {
        this.ContextDateTimeNow = contextDateTimeNow;
        ThreadScopeStack.Value.Push(this);
      }

      /// <summary>
      /// Pops whatever is on top of this thread's stack, so contexts must be disposed in reverse
      /// order on the thread that created them, as nested using blocks do.
      /// </summary>
      public void Dispose()
      {
        ThreadScopeStack.Value.Pop();
      }
    }
  }
}
