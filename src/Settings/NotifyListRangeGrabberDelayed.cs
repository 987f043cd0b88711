using System;
using System.Collections.Generic;
using Velletra.Base.Math;
using Velletra.Base.Scheduler;

namespace Velletra.Base.Settings
{
	/// <summary>
	/// Shows source items in the range [X, Y) of rangeToShow, refreshed after a short delay.
	/// </summary>
	public class NotifyListRangeGrabberDelayed<T> : IDisposable where T : class
	{
		private IReadonlyNotifyList<T> srcList;
		private IReadonlySetting<Int2> rangeToShow;
		/// <summary>
		/// Fills positions past the end of the source when one is given; negative positions are
		/// always skipped.
		/// </summary>
		private Func<T> outsideRangeGenerator;

		private IScheduler scheduler;
		private IScheduledHandle scheduledRecompute = null;
		
		private NotifyList<T> destList = new NotifyList<T>();
		public IReadonlyNotifyList<T> Result => destList;

		public NotifyListRangeGrabberDelayed(
			IReadonlyNotifyList<T> src,
			IReadonlySetting<Int2> range,
			IScheduler scheduler,
			Func<T> outsideRangeGenerator = null
			)
		{
			this.srcList = src;
			this.rangeToShow = range;

			this.scheduler = scheduler;
			
			//Optional generator for items past the end of the source list
			this.outsideRangeGenerator = outsideRangeGenerator;

			srcList.ItemAddedEvent += SrcOnItemAddedEvent; 
			srcList.ItemRemovedEvent += SrcOnItemRemovedEvent;
			srcList.ItemIndexChangedEvent += SrcListOnItemIndexChangedEvent;
			srcList.ItemChangedEvent += SrcListOnItemChangedEvent;
			
			rangeToShow.ChangedEvent += RangeOnChangedEvent;
			
			ReComputeRange();
		}
		
		private void SrcListOnItemChangedEvent(IReadonlyNotifyList<T> list, int index)
		{
			ScheduleReComputeRange();
		}

		private void SrcListOnItemIndexChangedEvent(IReadonlyNotifyList<T> list, T item, int prevIndex, int index)
		{
			ScheduleReComputeRange();
		}

		private void SrcOnItemAddedEvent(IReadonlyNotifyList<T> list, T item, int index)
		{
			ScheduleReComputeRange();
		}
		
		private void SrcOnItemRemovedEvent(IReadonlyNotifyList<T> list, T item)
		{
			ScheduleReComputeRange();
		}

		private void RangeOnChangedEvent(Int2 newValue, Int2 oldValue)
		{
			ScheduleReComputeRange();
		}

		private void ScheduleReComputeRange()
		{
			if (scheduler == null)
			{
				ReComputeRange();
				return;
			}
			
			// Many changes inside the 0.1 delay become one recompute, because a new task is made
			// only while none is pending.
			if (scheduledRecompute == null) scheduledRecompute = scheduler.InsertTask(0.100f, ReComputeRange, "Range ReCompute");
		}

		//NOTE: This is not the fastest way to do this, but it is easy to follow.
		//One way would be checking a hash table with the index of every item in the list prior to the enumeration as being inside bounds or not
		//You could do this in a later frame in order to spread out heavy performance hits.
		private void ReComputeRange()
		{
			try
			{
				var shouldShow = new List<T>();
	
				//Add in items that should show
				for (int i = rangeToShow.Value.X; i < rangeToShow.Value.Y; i++)
				{
					// Range (2,5) over a 3-item list shows srcList[2] plus two generated items, or
					// just srcList[2] with no generator.
					if (i >= 0 && i < srcList.Count) shouldShow.Add(srcList[i]);
					else if (i >= srcList.Count && outsideRangeGenerator != null) shouldShow.Add(outsideRangeGenerator());
				}
	
				//Add the items in the correct prder
				for (int i = 0; i < shouldShow.Count; i++)
				{
					// Moves, adds or inserts so Result[i] ends up as shouldShow[i], then the tail
					// is trimmed.
					if (destList.Contains(shouldShow[i])) destList.SetIndex(shouldShow[i], i);
					else if (i >= destList.Count) destList.Add(shouldShow[i]);
					else destList.Insert(i, shouldShow[i]);
				}
	
				//Remove filtered items
				for (var i = destList.Count - 1; i >= 0; i--)
				{
					if (i >= shouldShow.Count) destList.RemoveAt(i);
				}
			}
			finally
			{
				// Cleared even when the recompute throws, so later changes can schedule again.
				scheduledRecompute = null;
			}
		}

		public void Dispose()
		{
			srcList.ItemAddedEvent -= SrcOnItemAddedEvent; 
			srcList.ItemRemovedEvent -= SrcOnItemRemovedEvent;
			srcList.ItemIndexChangedEvent -= SrcListOnItemIndexChangedEvent;
			srcList.ItemChangedEvent -= SrcListOnItemChangedEvent;
		
			rangeToShow.ChangedEvent -= RangeOnChangedEvent;
		}
	}
}
