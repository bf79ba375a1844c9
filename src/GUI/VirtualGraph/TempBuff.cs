/*
 * Collects level changes for each line from concurrent callers into newest-first linked lists. On
 * each AdvanceTo call it flushes everything up to a common cut time to the matching Waveform, in
 * ascending time order. Put and AdvanceTo share the roots lists under one lock. Put turns each
 * level change into a square step. AdvanceTo pins every line at one cut time and splits the lists
 * there, then merges the flushed parts to find idle gaps longer than cutoff. It marks those gaps
 * dashed and shifts later points left so each gap is drawn only blank wide.
 */
using System;
using System.Collections;

using CableInterface.Serial;

namespace GUI.VirtualGraph {
	/// <summary>
	/// A scratchpad area where Dispatcher threads can put data items that might get
	/// sorted out of order, prior to sending them on their way to the Waveforms that
	/// will actually draw graphs.
	/// </summary>
	internal class TempBuff {
		/// <summary>
		/// An idle gap longer than this, in the units of the point times, is drawn shortened and
		/// dashed.
		/// </summary>
		private const long cutoff = 1000000000;
		/// <summary>
		/// Stretch kept solid on each side of a shortened gap before the dashed part begins.
		/// </summary>
		private const long transition = 50000000;
		/// <summary>
		/// Width to which each dashed gap is shrunk by the time shift in AdvanceTo.
		/// </summary>
		private const long blank = 100000000;

		private long lastTime;
		/// <summary>
		/// Total time removed from all gaps flushed so far; it is subtracted from every later point
		/// so the waveforms stay continuous across calls.
		/// </summary>
		private long totalCuttime;
		/// <summary>
		/// Head of each line's list, newest point first; each list ends in the sentinel made by the
		/// constructor.
		/// </summary>
		private ListElement[] roots;
		private Waveform[] waveforms;
		private int linenum;
		internal TempBuff(int linenum, Waveform[] waveforms) {
			this.linenum = linenum;
			this.waveforms = waveforms;
			// Every line starts with a sentinel at time 0 and level 0, so the first One bit on a
			// line produces a rising step.
			roots = new ListElement[linenum];
			for(int i = 0; i < linenum; i++) {
				roots[i] = new ListElement();
				roots[i].p.time = 0;
				roots[i].p.level = 0;
				roots[i].p.linemode = LineMode.Solid;
				roots[i].next = null;
			}
		}
		/// <summary>
		/// Only changes of level add points. Each change pushes four points: the old and new level
		/// at the bit's time form the vertical edge, then two copies of the new level 10 units
		/// later. The head therefore always holds the line's current level. Points are only pushed
		/// on the head, so a list stays newest-first only if a line's patterns arrive in time
		/// order.
		/// </summary>
		internal void Put(int whichLine, outputPair[] pattern) {
			int level;

			// Put and AdvanceTo share this lock, so no caller ever sees a list half-linked.
			lock(this) {
				if(whichLine < 0 || whichLine >= linenum) throw new ApplicationException("TempBuff.Put: " + "attempted to put into line " + whichLine + " but the last one is " + (linenum - 1));
				for(int i = 0; i < pattern.Length; i++) {
					if(pattern[i].data == bit.one) level = 1; else level = 0;
					if(level != roots[whichLine].p.level) {
						ListElement e1 = new ListElement();
						e1.p.time = pattern[i].time;
						e1.p.level = roots[whichLine].p.level;
						e1.p.linemode = LineMode.Solid;
						e1.next = roots[whichLine];
						ListElement e2 = new ListElement();
						e2.p.time = pattern[i].time;
						e2.p.level = level;
						e2.p.linemode = LineMode.Solid;
						e2.next = e1;
						ListElement e3 = new ListElement();
						e3.p.time = pattern[i].time + 10;
						e3.p.level = level;
						e3.p.linemode = LineMode.Solid;
						e3.next = e2;
						ListElement e4 = new ListElement();
						e4.p.time = pattern[i].time + 10;
						e4.p.level = level;
						e4.p.linemode = LineMode.Solid;
						e4.next = e3;
						roots[whichLine] = e4;
					}
				}
			}
		}
		
		/// <summary>
		/// Empty the contents of this scrap area up through some specified time,
		/// sorting the data into the appropriate waveforms in order.
		/// </summary>
		/// <param name="time">The time up through which it is safe to empty the scrap area.
		/// No events occuring prior to or up to this time may be added after the call.</param>
		/// <exception cref="ApplicationException">When the time specified is less than the time specified on the previous call.</exception>
		internal void AdvanceTo(long time) {
			ListElement le;
			long sillytime;

			lock(this) {
				if(time < lastTime) throw new ApplicationException("TempBuff.AdvanceTo: time=" + time + " is less than lastTime=" + lastTime);
				lastTime = time;
				//
				// Find a point in time that is beyond the last event in any line.
				// Note that it is necessary to scan forward to the first item in each line
				// that is less than the passed-in time; otherwise we might not see the latest
				// event in that row:
				//
				sillytime = Int64.MinValue;
				// Each line's first point at or before time is its latest settled event; the
				// largest of these, sillytime, becomes the flush point for all lines.
				for(int i = 0; i < linenum; i++) {
					le = roots[i];
					while(le.p.time > time) le = le.next;
					if(le.p.time > sillytime) sillytime = le.p.time;
				}
				//
				// Explode all lines at that point in time:
				//
				for(int i = 0; i < linenum; i++) {
					le = roots[i];
					ListElement ins_point = null;
					while(le.p.time > sillytime) {
						ins_point = le;
						le = le.next;
					}
					// A line with no point exactly at sillytime gets two copies of its level
					// there. h stays in the list to start the next segment, and v leaves with the
					// flushed part, so both segments meet at the same time and level.
					if(le.p.time < sillytime) {
						ListElement v = new ListElement();
						v.p.time = sillytime;
						v.p.level = le.p.level;
						v.p.linemode = LineMode.Solid;
						v.next = le;
						ListElement h = new ListElement();
						h.p.time = sillytime;
						h.p.level = le.p.level;
						h.p.linemode = LineMode.Solid;
						h.next = v;
						if(ins_point != null) {
							ins_point.next = h;
						} else {
							roots[i] = h;
						}
					}
				}
				//
				// Chop the lists at those points:
				//
				ListElement[] leftovers = new ListElement[linenum];
				for(int i = 0; i < linenum; i++) {
					le = roots[i];
					le = roots[i];
					while(le.p.time > sillytime) le = le.next;
					// Everything older than the first point at sillytime is detached for flushing;
					// roots keeps the newer points plus that point.
					leftovers[i] = le.next;
					le.next = null;
					le = leftovers[i];
					while(le != null) le = le.next;
				}
				//
				// Merge the chopped-off items of all lines into one list sorted by time:
				//
				ListElement result = new ListElement();
				result.p.time = sillytime;
				ListElement[] fronts = new ListElement[linenum];
				for(int i = 0; i < linenum; i++) fronts[i] = leftovers[i];
				bool continuing = true;
				long latest;
				while(continuing) {
					continuing = false;
					latest = Int64.MinValue;
					int whichLine = 0;
					for(int i = 0; i < linenum; i++) {
						if(fronts[i] != null) {
							continuing = true;
							if(fronts[i].p.time > latest) {
								latest = fronts[i].p.time;
								whichLine = i;
							}
						}
					}
					if(continuing) {
						ListElement new_result = new ListElement();
						new_result.p = fronts[whichLine].p;
						new_result.next = result;
						result = new_result;
						fronts[whichLine] = fronts[whichLine].next;
					}
				}
				//
				// We now have a scratch list containing all the points just before
				// sillytime, sorted in order of time; so insert nice straight lines
				// where we see periods of time exceeding some threshold and no activity
				// accordingly:
				//
				Queue cutzones = new Queue();
				le = result;
				while(le != null) {
					// A gap over cutoff between neighbouring events of any lines is an idle span
					// for all lines. For example, events at 1,000,000,000 and 3,000,000,000 give a
					// zone with start 1e9 and end 3e9.
					if(le.next != null && le.next.p.time - le.p.time > cutoff) {
						Interval zone = new Interval();
						zone.start = le.p.time;
						zone.end = le.next.p.time;
						cutzones.Enqueue(zone);
					}
					le = le.next;
				}
				Interval[] cutz = new Interval[cutzones.Count];
				if(cutzones.Count > 0) cutzones.CopyTo(cutz, 0);
				// The zones were found oldest first; the lines are walked newest first.
				Array.Reverse(cutz);
				int[] peak = new int[linenum];
				for(int i = 0; i < linenum; i++) {
					int current_zone = 0;
					le = leftovers[i];
					if(le != null) while(le.next != null) {
						// The zone at current_zone is used when it lies between this point and the
						// older point after it.
						if(cutz.Length > current_zone && cutz[current_zone].end <= le.p.time && cutz[current_zone].start >= le.next.p.time) {
							/* There is a cutzone after this item */
							ListElement[] cuttzone = new ListElement[4];
							cuttzone[0] = new ListElement();
							cuttzone[1] = new ListElement();
							cuttzone[2] = new ListElement();
							cuttzone[3] = new ListElement();
							// Four points go between le and le.next in newest-first order: solid
							// at end-transition, dashed one unit older, dashed at
							// start+transition, and solid one unit older. For the zone above these
							// are 2,950,000,000, 2,949,999,999, 1,050,000,000 and 1,049,999,999.
							cuttzone[0].p.time = cutz[current_zone].end - transition;
							cuttzone[0].p.level = le.p.level;
							cuttzone[0].p.linemode = LineMode.Solid;
							cuttzone[0].next = cuttzone[1];
							cuttzone[1].p.time = cuttzone[0].p.time - 1;
							cuttzone[1].p.level = cuttzone[0].p.level;
							cuttzone[1].p.linemode = LineMode.Dashed;
							cuttzone[1].next = cuttzone[2];
							cuttzone[2].p.time = cutz[current_zone].start + transition;
							cuttzone[2].p.level = le.next.p.level;
							cuttzone[2].p.linemode = LineMode.Dashed;
							cuttzone[2].next = cuttzone[3];
							cuttzone[3].p.time = cuttzone[2].p.time - 1;
							cuttzone[3].p.level = cuttzone[2].p.level;
							cuttzone[3].p.linemode = LineMode.Solid;
							cuttzone[3].next = le.next;
							le.next = cuttzone[0];
							// peak counts the flushed points: four per inserted zone, one per step
							// of the walk, and one more after the loop for the last point, if any.
							peak[i] += 4;
							le = cuttzone[3];
							current_zone++;
						}
						le = le.next;
						peak[i]++;
					}
					if(leftovers[i] != null) peak[i]++;
				}
				/*
				 * Here it is necessary to deal with the weird discontinuity and "freeze"
				 * effect, caused by the large timestamps on sequential times.  The solution
				 * is simple: we want to, for every single cutoff, insert a delay of the size
				 * of the cutoff minus the designated "blank" time.
				 */
				long nowcut = totalCuttime;
				for(int i = 0; i < linenum; i++) {
					if(peak[i] == 0) continue;
					VirtualPoint[] points = new VirtualPoint[peak[i]];
					le = leftovers[i];
					// Filled from the end because leftovers are newest first, so points ends up in
					// ascending time.
					int j = points.Length - 1;
					while(le != null) {
						points[j] = le.p;
						le = le.next;
						j--;
					}
					// Every line starts from the total shift of earlier calls.
					nowcut = totalCuttime;
					for(j = 0; j < points.Length; j++) {
						points[j].time -= nowcut;
						// points[j].time plus nowcut restores the original time, so each dashed
						// pair adds its original span minus blank to the shift for all later
						// points. For the zone above, 1,899,999,999 - 100,000,000 is added, which
						// moves the second dashed point to 1,150,000,000, exactly blank after the
						// first.
						if(points[j].linemode == LineMode.Dashed && points[j + 1].linemode == LineMode.Dashed) {
							nowcut += (points[j + 1].time - (points[j].time + nowcut)) - blank;
						}
					}
					waveforms[i].Insert(points);
				}
				// The shift reached by the last line carries over to the next call.
				totalCuttime = nowcut;
			}
		}
	}
}
