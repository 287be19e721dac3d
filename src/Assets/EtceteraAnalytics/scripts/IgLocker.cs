// A way to lock application using multiple keys. One key per locker.
// When at least one locker locked - "true" operator returns "true".
public class IgLocker
{
    /// <summary>
    /// Weak references, so a locker object does not stay in memory because it holds the lock;
    /// entries whose target died are only dropped by Cleanup.
    /// </summary>
    System.WeakReference[] lockers = new System.WeakReference[0];

    // event invoked when lock value is changed
    public event System.Action<bool> onChange;

    public bool locked {
        get {
            // Counts every array entry, including ones whose target was collected, so it can stay
            // true until the next Lock, Unlock or Cleanup compacts the array.
            return lockers.Length>0;
        }
    }
    public bool Lock(System.Object locker) {
        if (null==locker) throw new System.ArgumentNullException("locker");

        // Returns true and raises onChange(true) only on the unlocked-to-locked transition; adding
        // a locker while already locked returns false and raises nothing.
        bool wasLocked = locked;
        {
            Cleanup();
            IgUtils.ArrayAppendUnique(ref lockers, new System.WeakReference(locker));
        }
        if (!wasLocked && locked) {
            if (null!=onChange)
                onChange(true);
            return true;
        }
        return false;
    }
    public bool Unlock(System.Object locker) {
        if (null==locker) throw new System.ArgumentNullException("locker");

        bool wasLocked = locked;
        {
            Cleanup();
            // Removes every live entry pointing at this locker; onChange(false) fires only if that
            // leaves the array empty.
            IgUtils.ArrayRemoveIf(ref lockers, x => x!=null && x.Target==locker);
        }
        if ( wasLocked && !locked) {
            if (null!=onChange)
                onChange(false);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Compacts in place without keeping order: a dead entry is swapped with the last unchecked one
    /// and re-examined. Example: [a, dead, b] swaps positions 1 and 2, giving [a, b, dead] with num
    /// 2, then resizes to [a, b].
    /// </summary>
    public void Cleanup() {
        int num = lockers.Length;
        for (int i=0; i<num; ) {
            if ((lockers[i]==null) || (!lockers[i].IsAlive))
                IgUtils.Swap(ref lockers[i], ref lockers[--num]);
            else
                ++i;
        }

        if (num<lockers.Length)
            System.Array.Resize(ref lockers, num);
    }
    public bool IsLockedBy(System.Object locker) {
        if (null==locker) return false;

        foreach (System.WeakReference wr in lockers)
            if (wr!=null && wr.IsAlive && wr.Target==locker)
                return true;

        return false;
    }
    public static bool operator true(IgLocker d) {
        return d.locked;
    }
    public static bool operator false(IgLocker d) {
        return !d.locked;
    }
    public static implicit operator bool(IgLocker d) {
        return d.locked;
    }
    /// <summary>
    /// Mutates and returns the same instance, so "l += o" locks l with o and "l -= o" unlocks it.
    /// </summary>
    public static IgLocker operator +(IgLocker l, System.Object o) {
        l.Lock(o);
        return l;
    }
    public static IgLocker operator -(IgLocker l, System.Object o) {
        l.Unlock(o);
        return l;
    }
}
