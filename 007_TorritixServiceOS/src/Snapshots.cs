/*
 * Plain data holders for a snapshot, the events listed under it, and the outcome of applying one,
 * which refers to the applied Snapshot and the events that were rolled back.
 */
using System;
using System.Collections.Generic;

namespace Torritix.ServiceOS
{
    public class Snapshot
    {
        public Snapshot()
        {
            // Events starts as an empty list so callers can add to it at once;
            // ApplySnapshotResult.RolledBackEvents has no such default and stays null until set.
            this.Events = new List<SnapshotEvent>();
        }

        public int ID { get; set; }
        public DateTime CreationTime { get; set; }
        public int Type { get; set; }
        public string Description { get; set; }

        public List<SnapshotEvent> Events { get; set; }
    }

    public class SnapshotEvent
    {
        public int ID { get; set; }
        public int Type { get; set; }
        public DateTime CreationTime { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
    }

    public class ApplySnapshotResult
    {
        public string Result { get; set; }
        public DateTime AppliedTime { get; set; }
        public Snapshot AppliedSnapshot { get; set; }
        public List<SnapshotEvent> RolledBackEvents { get; set; }
    }
}
