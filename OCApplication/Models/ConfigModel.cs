/*
 * Holds the editable settings of one region: the region, its in and out counters, thresholds,
 * capacity images and occupancy totals. Setting Region keeps the assigned object as the original
 * and binds a copy, so edits touch only the copy until Save pushes them back. Refresh clears
 * everything, then loads counters, thresholds and the occupancy log through SharedObject's service
 * actions on background tasks, one after another. Save writes the region, then replaces the
 * counters and thresholds on the service by deleting and re-adding them, and then uploads any
 * images. CounterModel pairs a counter with its camera.
 */
using OCApplication.Collections;
using OCApplication.Extensions;
using OCCommon.Extensions;
using OCCommon.Services.Remoting.Types;
using OCCommon.Services.Remoting.Types.Dto;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using Pelco.Phoenix.Common.Extensions.CollectionExtensions;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace OCApplication.Models
{
	internal class ConfigModel : BindableBase
	{
		private SharedObject _sharedObject;
		private RegionDto _region;
		private RegionDto _originalRegion;
		private long _totalInCount;
		private long _totalOutCount;
		private int _occupancyCount;
		private string _underCapacityImage;
		private string _overCapacityImage;

		public CounterCollection InCounters { get; }
		public CounterCollection OutCounters { get; }
		public ThresholdItemCollection Thresholds { get; }

		/// <summary>
		/// The object last assigned to Region, not the edited copy.
		/// </summary>
		public RegionDto RawRegion => _originalRegion;

		public ConfigModel()
		{
			InCounters = new CounterCollection();
			OutCounters = new CounterCollection();
			Thresholds = new ThresholdItemCollection();
		}

		public string UnderCapacityImage
		{
			get { return _underCapacityImage; }
			set { SetProperty(ref _underCapacityImage, value); }
		}

		public string OverCapacityImage
		{
			get { return _overCapacityImage; }
			set { SetProperty(ref _overCapacityImage, value); }
		}

		public RegionDto Region
		{
			get { return _region; }
			// A null value sets both the original and the bound region to null. Otherwise the
			// bound region is a new RegionDto built from the value.
			set
			{
				_originalRegion = value;
				if (value != null)
				{
					value = new RegionDto(value);
				}
				SetProperty(ref _region, value);
			}
		}

		public SharedObject SharedObject
		{
			get { return _sharedObject; }
			set { SetProperty(ref _sharedObject, value); }
		}

		public long TotalInCount
		{
			get { return _totalInCount; }
			set { SetProperty(ref _totalInCount, value); }
		}

		public long TotalOutCount
		{
			get { return _totalOutCount; }
			set { SetProperty(ref _totalOutCount, value); }
		}

		public int OccupancyCount
		{
			get { return _occupancyCount; }
			set { SetProperty(ref _occupancyCount, value); }
		}

		public void RestoreRegion()
		{
			// Re-assigning the original makes a fresh copy, discarding edits made to the bound
			// region.
			Region = _originalRegion;
		}

		public void Clear()
		{
			TotalInCount = 0;
			TotalOutCount = 0;
			OccupancyCount = 0;
			InCounters.Clear();
			OutCounters.Clear();
			Thresholds.Clear();
			OverCapacityImage = string.Empty;
			UnderCapacityImage = string.Empty;
		}

		public async Task Refresh()
		{
			// Clears first, so a null shared object or region leaves the model empty rather than
			// holding the previous region's data.
			Clear();

			if (_sharedObject == null || Region == null)
			{
				return;
			}

			var counters = await Task.Run(() => _sharedObject.ServiceActions.GetCounters(Region.Id.Value));
			// Only directions of exactly "in" or "out" are kept, and counters with any other
			// direction are dropped.
			InCounters.AddRange(counters.Where(c => c.Direction == "in").Select(c => c.ToModel()));
			OutCounters.AddRange(counters.Where(c => c.Direction == "out").Select(c => c.ToModel()));

			var thresholds = await Task.Run(() => _sharedObject.ServiceActions.GetThresholds(Region.Id.Value));
			Thresholds.AddRange(thresholds.Select(t => t.ToItem()));

			var occlog = await Task.Run(() => _sharedObject.ServiceActions.GetOccupancyLog(Region.Id.Value));
			// With no log, the totals stay at the zeros set by Clear.
			if (occlog != null)
			{
				TotalInCount = occlog.TotalIn;
				TotalOutCount = occlog.TotalOut;
				OccupancyCount = occlog.Occupancy;
			}
		}

		public async Task Save()
		{
			// Both are captured first, because assigning Region below also overwrites
			// _originalRegion through the setter.
			var selectedRegion = Region;
			var originalRegion = _originalRegion;

			if (_sharedObject == null || selectedRegion == null)
			{
				return;
			}

			try
			{
				var region = await Task.Run(() => _sharedObject.ServiceActions.AddUpdateRegion(selectedRegion));
				Region = region;
				// Puts the pre-save original back so that the later Update changes the object
				// callers passed in.
				_originalRegion = originalRegion;

				await Task.Run(() => _sharedObject.ServiceActions.DeleteCounters(selectedRegion.Id.Value, true));

				// One call per device: for example, two in counters on camera A and one on B give
				// two calls carrying 2 and 1 counters. The first camera of each group stands for
				// the device.
				var camsIn = InCounters.GroupBy(m => m.Camera.VxDeviceId).Select(g => g.First()).Select(m => m.Camera);
				foreach (var camera in camsIn)
				{
					var counters = InCounters.Where(m => m.Camera.VxDeviceId == camera.VxDeviceId).Select(m => m.Counter).ToArray();
					await Task.Run(() => _sharedObject.ServiceActions.AddUpdateCounters(selectedRegion.Id.Value, camera, counters, true));
				}

				// The false flag targets the out counters, matching the true flag used for the in
				// set.
				await Task.Run(() => _sharedObject.ServiceActions.DeleteCounters(selectedRegion.Id.Value, false));

				var camsOut = OutCounters.GroupBy(m => m.Camera.VxDeviceId).Select(g => g.First()).Select(m => m.Camera);
				foreach (var camera in camsOut)
				{
					var counters = OutCounters.Where(m => m.Camera.VxDeviceId == camera.VxDeviceId).Select(m => m.Counter).ToArray();
					await Task.Run(() => _sharedObject.ServiceActions.AddUpdateCounters(selectedRegion.Id.Value, camera, counters, false));
				}

				// Thresholds are replaced as a whole: all are deleted, then the current list is
				// sent in one call.
				await Task.Run(() => _sharedObject.ServiceActions.DeleteThresholds(selectedRegion.Id.Value));
				var thresholdDtos = Thresholds.Select(t => t.ToDto()).ToArray();
				await Task.Run(() => _sharedObject.ServiceActions.AddUpdateThresholds(selectedRegion.Id.Value, thresholdDtos));

				if (OverCapacityImage.IsValid())
				{
					await Task.Run(() => _sharedObject.ServiceActions.SaveImage(selectedRegion.Id.Value, true, OverCapacityImage));
				}
				if (UnderCapacityImage.IsValid())
				{
					await Task.Run(() => _sharedObject.ServiceActions.SaveImage(selectedRegion.Id.Value, false, UnderCapacityImage));
				}

				// Udate _originalRegion with Selected Region
				_originalRegion.Update(selectedRegion);
			}
			catch (Exception ex)
			{
				// Logs and rethrows. Service calls that already finished are not undone.
				Log.Error(ex, "Threw while Save");
				throw;
			}
		}

		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
	}

	/// <summary>
	/// Immutable pairing of a counter with the camera it runs on.
	/// </summary>
	internal class CounterModel
	{
		public CounterItem Counter { get; }
		public CameraItem Camera { get; }

		public CounterModel(CounterItem counter, CameraItem camera)
		{
			Counter = counter;
			Camera = camera;
		}
	}
}
