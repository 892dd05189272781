using System.Windows.Media.Media3D;
using Tornado;

namespace CubeTest.Components
{
	/// <summary>
	/// One box's drawn state in one recorded frame, which the Recorder puts back on replay.
	/// </summary>
	public class BodyFrameState
	{
		public int FrameNo;
		public Box Box;
		public Matrix3D Transformation;
		public Quaternion Orientation;

		public BodyFrameState(int frameNo, Box box)
		{
			this.FrameNo = frameNo;
			this.Box = box;
			this.Transformation = box.Transformation;
			Quaternion q = box.Body.Orientation;
			this.Orientation = new Quaternion(q.R, q.I, q.J, q.K);
		}

		public void Dispose()
		{
			this.Box = null;
			this.Orientation = null;
		}
	}
}
