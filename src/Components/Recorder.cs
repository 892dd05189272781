/*
 * Records box states frame by frame and replays them, forward at one frame per Update or in
 * reverse at three. Add stores a snapshot only while idle. NextFrame advances the shared
 * Common.FrameNo that Add stamps onto each snapshot. BeginPlayback or BeginPlaybackReverse sets
 * the playback position, and Update then applies each snapshot's transformation and orientation to
 * its box. When either end of the list is passed, Stop raises Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornado;

namespace CubeTest.Components
{
	public class Recorder
	{
		public bool IsPlaying
		{
			get { return (Direction != 0); }
		}

		/// <summary>
		/// Entry count at the last NextFrame call, used to detect frames that recorded nothing.
		/// </summary>
		private int _countLastFrame = 0;
		/// <summary>
		/// Never reset, so across this object's lifetime only the first frame with no new entries
		/// still advances FrameNo.
		/// </summary>
		private int _stillCount = 0;
		private List<BodyFrameState> _recording = new List<BodyFrameState>(1000);
		public event EventHandler Finished;

		/// <summary>
		/// After this the list is null, so any further call on this Recorder throws.
		/// </summary>
		public void Dispose()
		{
			foreach (BodyFrameState bfs in _recording)
			{
				bfs.Dispose();
			}
			_recording.Clear();
			_recording = null;
		}

		public void Add(Box box)
		{
			if (Direction == 0)
			{
				BodyFrameState bState = new BodyFrameState(
					 Common.FrameNo,
					 box);
				_recording.Add(bState);
			}
		}

		public void NextFrame()
		{
			if (_countLastFrame == _recording.Count)
			{
				_stillCount += 1;
				if (_stillCount < 2)
					Common.FrameNo += 1;
			}
			else
			{
				Common.FrameNo += 1;
				_countLastFrame = _recording.Count;
			}
		}

		public void BeginPlaybackReverse()
		{
			if (_recording.Count > 0)
			{
				Position = _recording.Count - 1;
				Direction = -1;
				PlaybackSpeed = 3;
				CurrentFrame = _recording[Position].FrameNo;
			}
			else
				Stop();
		}

		public void BeginPlayback()
		{
			if (_recording.Count > 0)
			{
				Position = 0;
				Direction = 1;
				PlaybackSpeed = 1;
				CurrentFrame = _recording[Position].FrameNo;
			}
			else
				Stop();
		}

		public void Stop()
		{
			Direction = 0;
			if (this.Finished != null)
				Finished(this, EventArgs.Empty);
		}

		/// <summary>
		/// Direction is 1 forward, -1 reverse and 0 idle; IsPlaying and Add both depend on it.
		/// </summary>
		private int CurrentFrame = 0;
		private int Position = 0;
		private int Direction = 0;
		private int PlaybackSpeed = 1;

		public void Update()
		{
			if (Direction != 0)
			{
				for (int i = 0; i < PlaybackSpeed; i++)
				{
					// Several boxes can share one frame number, so every consecutive entry
					// matching CurrentFrame is applied before the frame moves on.
					while (CurrentFrame == _recording[Position].FrameNo)
					{
						_recording[Position].Box.Transformation = _recording[Position].Transformation;
						_recording[Position].Box.Body.Orientation = _recording[Position].Orientation;

						Position += Direction;

						// Playback stops after the first entry in reverse or the last one forward.
						if (Position < 0 || Position >= _recording.Count)
						{
							Stop();
							return;

						}
					}

					// Runs PlaybackSpeed times per Update; in reverse at speed 3, frames 30, 29
					// and 28 are all applied in one call.
					CurrentFrame += Direction;

				}
			}
		}

		public void Clear()
		{
			// Drops each box reference before the list is emptied; unlike Dispose, the snapshots
			// are not disposed.
			for (int i = _recording.Count - 1; i >= 0; i--)
				_recording[i].Box = null;

			_recording.Clear();
		}
	}
}
