/*
 * Keeps the 0/1 signal levels of the last five seconds and turns any part of that span into line
 * fragments for drawing. Insert places timestamped points into a time-sorted linked list that ends
 * in a long.MaxValue sentinel, and slides the window forward when a newer point arrives. Query
 * walks the same list for a percent range of the window. Both methods lock the instance, so an
 * inserting thread and a drawing thread never see the list half-changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GUI.VirtualGraph
{
    class Waveform
    {
        const long MaxTime = 5000000000;   // in ns (=5s)
        /// <summary>
        /// Head of the list. Its level is the one in force at the window start, and its time is
        /// always long.MinValue, so every search passes it.
        /// </summary>
        ListElement root;
        long BeginTime;
        long EndTime;
        float one;
        float zero;

        internal Waveform(float one, float zero)
        {
            this.one = one;
            this.zero = zero;

            // The window starts as the five seconds before time zero, so the first point with a
            // positive time moves it.
            BeginTime = -MaxTime;
            EndTime = 0;

            root = new ListElement();
            root.p.level = 0;
            root.p.linemode = LineMode.Solid;
            root.p.time = long.MinValue;
            
            root.next = new ListElement();
            root.next.p.level = -1;
            root.next.p.time = long.MaxValue;
            root.next.p.linemode = LineMode.Solid;
            root.next.next = null;
        }

        internal void Insert(VirtualPoint[] newps)
        {
            lock (this)
            {
                int i;
                VirtualPoint newp;
                ListElement cur, ele;

                for (i = 0; i < newps.Length; i++)
                {
                    newp = newps[i];

                    // insert
                    cur = root;
                    ele = new ListElement();
                    ele.p = newp;
                    // The walk goes past points with an equal time, so a new point lands after
                    // them and a batch keeps its order.
                    while (ele.p.time >= cur.next.p.time)
                        cur = cur.next;

                    ele.next = cur.next;
                    cur.next = ele;

                    // delete out-of-scope elements from the front
                    if (ele.p.time > EndTime)
                    {
                        EndTime = ele.p.time;
                        BeginTime = EndTime - MaxTime;

                        cur = root;
                        while (cur.next.p.time < BeginTime)
                            cur = cur.next;
                        cur.p.time = long.MinValue;
                        root = cur;
                    }
                }
            }
        }

        internal Fragment[] Query(int from, int to)
        {
            lock (this)
            {
                Queue ps = new Queue();
                Queue fs = new Queue();

                if (from < 0 || from > 100 || to < 0 || to > 100)
                    throw new ApplicationException("Waveform.Query: invalid window given: from=" + from + ", to=" + to);

                // Percent bounds become times: with a window of 2 s to 7 s, from=20 and to=60 give
                // t1=3 s and t2=5 s.
                long t1 = BeginTime + (long)(from / 100d * (EndTime - BeginTime));
                long t2 = BeginTime + (long)(to / 100d * (EndTime - BeginTime));

                ListElement cur = root;
                while (cur.next.p.time < t1)
                    cur = cur.next;

                FloatPoint tmpp = new FloatPoint();
                tmpp.x = 0;
                if (cur.p.level == 0)
                    tmpp.y = zero;
                else if (cur.p.level == 1)
                    tmpp.y = one;
                else
                    throw new ApplicationException("Waveform.Query: invalid point found! level=" + cur.p.level + ", time=" + cur.p.time + ", linemode=" + cur.p.linemode);
                ps.Enqueue(tmpp);

                LineMode lastlinemode = cur.p.linemode;

                // When from equals to, no point lies before t2, so the division by t2 - t1 below
                // is never reached.
                while (cur.next.p.time < t2)
                {
                    // A mode change closes the current fragment, and the next fragment starts at
                    // the point where the new mode begins.
                    if (cur.next.p.linemode != lastlinemode)
                    {
                        FloatPoint[] pp = new FloatPoint[ps.Count];
                        ps.CopyTo(pp, 0);
                        Fragment f = new Fragment();
                        f.points = pp;
                        f.linemode = lastlinemode;
                        fs.Enqueue(f);
                        ps.Clear();
                    }

                    tmpp = new FloatPoint();
                    tmpp.x = (float)(cur.next.p.time - t1) / (t2 - t1);
                    if (cur.next.p.level == 0)
                        tmpp.y = zero;
                    else if (cur.next.p.level == 1)
                        tmpp.y = one;
                    else
                        throw new ApplicationException("Waveform.Query: invalid point found! level=" + cur.next.p.level + ", time=" + cur.next.p.time + ", linemode=" + cur.next.p.linemode);
                    ps.Enqueue(tmpp);


                    cur = cur.next;
                    lastlinemode = cur.p.linemode;
                }

                // The level still in force at t2 closes the last fragment at x=1, and that
                // fragment carries the mode of the last point.
                tmpp = new FloatPoint();
                tmpp.x = 1;
                if (cur.p.level == 0)
                    tmpp.y = zero;
                else if (cur.p.level == 1)
                    tmpp.y = one;
                else
                    throw new ApplicationException("Waveform.Query: invalid point found! level=" + cur.p.level + ", time=" + cur.p.time + ", linemode=" + cur.p.linemode);
                ps.Enqueue(tmpp);

                FloatPoint[] p = new FloatPoint[ps.Count];
                ps.CopyTo(p, 0);
                Fragment f2 = new Fragment();
                f2.points = p;
                f2.linemode = lastlinemode;
                fs.Enqueue(f2);

                Fragment[] fragments = new Fragment[fs.Count];
                fs.CopyTo(fragments, 0);
                return fragments;
            }
        }
    }
}
