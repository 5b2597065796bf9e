/*
 * Keeps track of which rows stay marked when a result list is reloaded and chooses the index to
 * resume at. MarkedValues holds ';'-separated "id:..." entries. Recalc compares the previous
 * primary keys with the new list, keeps the entries whose ids survive, and returns a position in
 * the new list. The previous keys sit in a static dictionary under StoreKey, so instances sharing
 * a key see the same list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Srch
{
    public class MarkedIds
    {
        private Dictionary<string, object> Prev = new Dictionary<string, object>();
        private Dictionary<long, string> _marked = new Dictionary<long, string>();
        private List<string> _keptMarked = new List<string>();

        public Func<object, string> GetId;

        public string MarkedValues { get; set; }
        public string CurrentIds { get; set; }

        /// <summary>
        /// Static, so it is shared by all instances and threads. Entries are overwritten and never
        /// removed.
        /// </summary>
        static ConcurrentDictionary<string, StoreItem> Store = new ConcurrentDictionary<string, StoreItem>();
        public string StoreKey;
        long[] _PrevPKs = null;
        public long[] PrevPKs 
        { 
            get 
            {
                // Loaded lazily from Store on the first get, and only when StoreKey is set.
                if (_PrevPKs == null && StoreKey != null)
                {
                    StoreItem si;
                    if (Store.TryGetValue(StoreKey, out si))
                        _PrevPKs = si.PKs;
                }
                return _PrevPKs;
            } 
            set 
            {
                _PrevPKs = value;
                // The setter writes through to Store, which lets the next instance with the same
                // key read this list.
                if (StoreKey != null)
                    Store[StoreKey] = new StoreItem { PKs = _PrevPKs };
            } 
        }
        public int CurrentPos = -1;
        
        public int Recalc(long[] nds)
        {
            // With no marks, Recalc only remembers the new list as the previous one and returns 0.
            if (string.IsNullOrEmpty(MarkedValues))
            {
                PrevPKs = nds;
                return 0;
            }
            var vs = MarkedValues.Split(';');
            for (int i = 0; i != vs.Length; i++)
            {
                // Each entry needs a ':' after a numeric id. Without the ':', IndexOf returns -1
                // and Substring throws; a duplicate id keeps its last entry.
                int p = vs[i].IndexOf(':');
                var id = vs[i].Substring(0, p);
                _marked[long.Parse(id)] = vs[i];
            }
            var prevs = PrevPKs ?? new long[0];
            var newIds = new Dictionary<long, int>(nds.Length);
            for (int i = 0; i != nds.Length; i++)
                newIds[nds[i]] = i;
            var prevIds = new Dictionary<long, int>(prevs.Length);
            var keptMarkedIds = new List<int>(_marked.Count);
            int lastMarked = -1;
            // Records the last previous index that was marked, and the marked indexes whose ids
            // are still in the new list.
            for (int i = 0; i != prevs.Length; i++)
            {
                prevIds[prevs[i]] = i;
                if (_marked.ContainsKey(prevs[i]))
                {
                    lastMarked = i;
                    if (newIds.ContainsKey(prevs[i]))
                        keptMarkedIds.Add(i);
                }
                if (newIds.ContainsKey(prevs[i]) && _marked.ContainsKey(prevs[i]))
                {
                    _keptMarked.Add(_marked[prevs[i]]);
                    _marked.Remove(prevs[i]);
                }
            }
            PrevPKs = nds;
            MarkedValues = string.Join(";", _keptMarked);
            // Returns 0 when none of the marked ids appeared in the previous list.
            if (lastMarked == -1)
                return 0;
            if (keptMarkedIds.Count != 0)
            {
                // Resumes at the new index of the last surviving marked id, taken in previous-list
                // order.
                var lastKeptMarkedId = prevs[keptMarkedIds.Last()];
                CurrentPos = newIds[lastKeptMarkedId];
                return CurrentPos;
            }
            // Example: previous [10,20,30], marked 20, new [10,30]. 20 is gone, so the scan
            // forward finds 30 and returns 1.
            for (int i = lastMarked; i != prevs.Length; i++)
            {
                if (newIds.TryGetValue(prevs[i], out CurrentPos))
                    return CurrentPos;
            }
            // Scans backward from the mark and steps one past the hit, capped at the last index.
            // Previous [10,20,30] with 30 marked and new [10,20] returns 1.
            for (int i = lastMarked; i != -1; i--)
            {
                if (newIds.TryGetValue(prevs[i], out CurrentPos))
                {
                    if (CurrentPos < nds.Length - 1)
                        CurrentPos++;
                    return CurrentPos;
                }
            }
            return 0;
        }
    }

    class StoreItem
    {
        public long[] PKs;
    }
}
