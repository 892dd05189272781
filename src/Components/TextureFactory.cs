/*
 * Builds face textures for scene objects. Each static property passes an image file name and two
 * size arguments to a new FaceTexture. Every read constructs a fresh instance. Two reads of the
 * same property therefore give separate objects, so callers that want to share a texture must keep
 * the reference. Most textures pass 64 and 64; a few pass larger or uneven sizes.
 */
using Tornado;
using System.Windows;


namespace CubeTest.Components
{
	public class TextureFactory
	{
		/// <summary>
		/// Reading this or any other property here allocates a new texture each time, so reading it
		/// inside a per-frame loop repeats the construction.
		/// </summary>
		public static FaceTexture Cube1
		{
			get
			{
				return new FaceTexture("SOTCTexture.jpg", 64, 64);
			}
		}
		public static FaceTexture Ball
		{
			get
			{
				return new FaceTexture("ball.png", 64, 64);
			}
		}
		public static FaceTexture CannonBall
		{
			get
			{
				return new FaceTexture("ball2.png", 64, 64);
			}
		}
		/// <summary>
		/// The X1 and X2 variants use separate image files from the plain cannon ball, and the
		/// plasma ball follows the same pattern.
		/// </summary>
		public static FaceTexture CannonBallBonusX1
		{
			get
			{
				return new FaceTexture("ball2Powerup1.png", 64, 64);
			}
		}
		public static FaceTexture CannonBallBonusX2
		{
			get
			{
				return new FaceTexture("ball2Powerup2.png", 64, 64);
			}
		}
		public static FaceTexture PlasmaBall
		{
			get
			{
				return new FaceTexture("ball3.png", 64, 64);
			}
		}
		public static FaceTexture PlasmaBallBonusX1
		{
			get
			{
				return new FaceTexture("ball3Powerup1.png", 64, 64);
			}
		}
		public static FaceTexture PlasmaBallBonusX2
		{
			get
			{
				return new FaceTexture("ball3Powerup2.png", 64, 64);
			}
		}
		/// <summary>
		/// The plain, X1 and X2 balls share the same 64 by 64 sizes as this one.
		/// </summary>
		public static FaceTexture OuterBonus
		{
			get
			{
				return new FaceTexture("bonusOuter.png", 64, 64);
			}
		}
		/// <summary>
		/// Passes 128 and 128, unlike the 64 by 64 numbered and lettered crate variants below.
		/// </summary>
		public static FaceTexture Crate
		{
			get
			{
				return new FaceTexture("crate.jpg", 128, 128);
			}
		}
		public static FaceTexture Crate_1
		{
			get
			{
				return new FaceTexture("crate_1.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_2
		{
			get
			{
				return new FaceTexture("crate_2.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_3
		{
			get
			{
				return new FaceTexture("crate_3.jpg", 64, 64);
			}
		}
		/// <summary>
		/// Shares the 128 by 128 size of Crate; every other crate variant uses 64.
		/// </summary>
		public static FaceTexture Crate_S
		{
			get
			{
				return new FaceTexture("crateS.jpg", 128, 128);
			}
		}
		public static FaceTexture Crate_C
		{
			get
			{
				return new FaceTexture("crate_c.jpg", 64, 64);
			}
		}
		/// <summary>
		/// Each lettered crate uses a separate image file named with its letter.
		/// </summary>
		public static FaceTexture Crate_U
		{
			get
			{
				return new FaceTexture("crate_u.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_B
		{
			get
			{
				return new FaceTexture("crate_b.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_E
		{
			get
			{
				return new FaceTexture("crate_e.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_P
		{
			get
			{
				return new FaceTexture("crate_p.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_L
		{
			get
			{
				return new FaceTexture("crate_l.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_A
		{
			get
			{
				return new FaceTexture("crate_a.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_Y
		{
			get
			{
				return new FaceTexture("crate_y.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_M
		{
			get
			{
				return new FaceTexture("crate_m.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_N
		{
			get
			{
				return new FaceTexture("crate_n.jpg", 64, 64);
			}
		}
		public static FaceTexture Crate_I
		{
			get
			{
				return new FaceTexture("crate_i.jpg", 64, 64);
			}
		}
		public static FaceTexture Metal
		{
			get
			{
				return new FaceTexture("metal1.jpg", 64, 64);

			}
		}
		/// <summary>
		/// All three stone block variants pass 128 and 128, while StoneBlockTop below passes 64.
		/// </summary>
		public static FaceTexture StoneBlock
		{
			get
			{
				return new FaceTexture("stoneBlock.jpg", 128, 128);

			}
		}
		public static FaceTexture StoneBlock2
		{
			get
			{
				return new FaceTexture("stoneBlock2.jpg", 128, 128);

			}
		}
		public static FaceTexture StoneBlock_S
		{
			get
			{
				return new FaceTexture("stoneBlock_S.jpg", 128, 128);

			}
		}
		public static FaceTexture StoneBlockTop
		{
			get
			{
				return new FaceTexture("stoneBlockTop.jpg", 64, 64);

			}
		}
		public static FaceTexture AztecWallTop
		{
			get
			{
				return new FaceTexture("wallTop.jpg", 64, 64);

			}
		}
		/// <summary>
		/// The only texture whose two size arguments differ: 64 and 192.
		/// </summary>
		public static FaceTexture AztecWallSide
		{
			get
			{
				return new FaceTexture("wallSide.jpg", 64, 192);

			}
		}
	}
}
