/*
 * Static builders that turn sizes and textures into boxes, spheres, powerups and flat planes.
 * Every box goes through Create, which builds six image faces around the origin and attaches a
 * rigid body with mass 20, damping, gravity and an inertia tensor. Crate, hammer and stone
 * variants then replace the mass and rebuild the tensor to match it. Spheres and powerups go
 * through CreateSphere, which fills a caller-supplied object with one image face and a rigid body.
 * Images load from the relative "images/" folder.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using Tornado;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;

namespace CubeTest.Components
{
	public class ObjectFactory
	{
		#region boxes
		/// <summary>
		/// Uses the same 64×64 texture on all six faces, with a default size of 50 on each axis.
		/// </summary>
		public static Box CreateCube(Vector3 position, double width = 50, double height = 50, double depth = 50)
		{
			FaceTexture[] textures = new FaceTexture[6];
			textures[0] = new FaceTexture("SOTCTexture.jpg", 64, 64);
			textures[1] = new FaceTexture("SOTCTexture.jpg", 64, 64);
			textures[2] = new FaceTexture("SOTCTexture.jpg", 64, 64);
			textures[3] = new FaceTexture("SOTCTexture.jpg", 64, 64);
			textures[4] = new FaceTexture("SOTCTexture.jpg", 64, 64);
			textures[5] = new FaceTexture("SOTCTexture.jpg", 64, 64);
			return ObjectFactory.Create(position, width, height, depth, textures);
		}
		/// <summary>
		/// Uses a default mass of 10.
		/// </summary>
		public static Box CreateCrate(Vector3 position, double size, FaceTexture texture)
		{
			return ObjectFactory.CreateCrate(position, size, texture, 10);
		}
		/// <summary>
		/// Create built the inertia tensor for mass 20, so it is rebuilt here from the half size
		/// and the new mass. Without this, rotation would respond as if the mass were still 20.
		/// </summary>
		public static Box CreateCrate(Vector3 position, double size, FaceTexture texture, double mass)
		{
			FaceTexture[] textures = new FaceTexture[6] { texture, texture, texture, texture, texture, texture };
			Box retVal = ObjectFactory.Create(position, size, size, size, textures);
			retVal.Body.Mass = mass;
			Matrix3 iTensor = new Matrix3();
			iTensor.SetBlockInertiaTensor(retVal.HalfSize, retVal.Body.Mass);
			retVal.Body.SetInertiaTensor(iTensor);
			return retVal;
		}
		/// <summary>
		/// Same as a crate, but with the mass fixed at 10.
		/// </summary>
		public static Box CreateHammer(Vector3 position, double size, FaceTexture texture)
		{
			FaceTexture[] textures = new FaceTexture[6] { texture, texture, texture, texture, texture, texture };
			Box retVal = ObjectFactory.Create(position, size, size, size, textures);
			retVal.Body.Mass = 10;
			Matrix3 iTensor = new Matrix3();
			iTensor.SetBlockInertiaTensor(retVal.HalfSize, retVal.Body.Mass);
			retVal.Body.SetInertiaTensor(iTensor);
			return retVal;
		}
		/// <summary>
		/// Indices 0–3 are the Z- and X-facing sides; 4 and 5 are the top and bottom faces. Mass
		/// 1000 with IgnoreCamera set.
		/// </summary>
		public static Box CreateStoneBlock(Vector3 position, double size)
		{
			FaceTexture[] textures = new FaceTexture[6] { TextureFactory.StoneBlock, TextureFactory.StoneBlock, TextureFactory.StoneBlock, TextureFactory.StoneBlock, TextureFactory.StoneBlockTop, TextureFactory.StoneBlockTop };
			Box retVal = ObjectFactory.Create(position, size, size, size, textures);
			retVal.Body.Mass = 1000;
			retVal.IgnoreCamera = true;
			Matrix3 iTensor = new Matrix3();
			iTensor.SetBlockInertiaTensor(retVal.HalfSize, retVal.Body.Mass);
			retVal.Body.SetInertiaTensor(iTensor);
			return retVal;
		}
		/// <summary>
		/// The top texture goes on the X-facing faces 2 and 3. Create only tests for Tall, so Wide
		/// is scaled the same as Normal.
		/// </summary>
		public static Box CreateWideSlab1(Vector3 position, double width, double height, double depth)
		{
			FaceTexture[] textures = new FaceTexture[6] { TextureFactory.AztecWallSide, TextureFactory.AztecWallSide, TextureFactory.AztecWallTop, TextureFactory.AztecWallTop, TextureFactory.AztecWallSide, TextureFactory.AztecWallSide };
			return ObjectFactory.Create(position, width, height, depth, textures, ObjectDimensions.Wide);
		}
		/// <summary>
		/// The top texture goes on faces 4 and 5, and Tall switches which scale factors those faces
		/// and the side faces use.
		/// </summary>
		public static Box CreateTallSlab1(Vector3 position, double width, double height, double depth)
		{
			FaceTexture[] textures = new FaceTexture[6] { TextureFactory.AztecWallSide, TextureFactory.AztecWallSide, TextureFactory.AztecWallSide, TextureFactory.AztecWallSide, TextureFactory.AztecWallTop, TextureFactory.AztecWallTop };
			return ObjectFactory.Create(position, width, height, depth, textures, ObjectDimensions.Tall);
		}
		#endregion
		#region spheres
		/// <summary>
		/// Keeps CreateSphere's default mass of 10.
		/// </summary>
		public static Sphere CreateFootballFire(Vector3 position)
		{
			Sphere retVal = new Sphere();
			CreateSphere(retVal, position, 1, TextureFactory.Ball);
			return retVal;
		}
		public static Sphere CreateCannonBallFire(Vector3 position)
		{
			Sphere retVal = new Sphere();
			CreateSphere(retVal, position, 1, TextureFactory.CannonBall);
			retVal.Body.Mass = 40;
			return retVal;
		}
		public static Sphere CreatePlasmaFire(Vector3 position)
		{
			Sphere retVal = new Sphere();
			CreateSphere(retVal, position, 1, TextureFactory.PlasmaBall);
			retVal.Body.Mass = 60;
			return retVal;
		}
		#endregion
		#region powerups
		/// <summary>
		/// A count of 2 picks the X2 texture and any other count picks X1, but Count stores the
		/// value as given. The core is not billboarded so Powerup.Update can spin it.
		/// </summary>
		public static Powerup CreateCannonBallBonus(Vector3 position, int count)
		{
			Powerup retVal = new Powerup();
			FaceTexture texture;
			switch (count)
			{
				case 2:
					texture = TextureFactory.CannonBallBonusX2;
					break;
				default:
					texture = TextureFactory.CannonBallBonusX1;
					break;
			}
			retVal.PowerupType = PowerupType.CannonBall;
			retVal.Count = count;
			CreateSphere(retVal, position, 2, texture);
			retVal.Child.IsBillboard = false;
			AddPowerupOuterRing(retVal, 3, TextureFactory.OuterBonus);
			return retVal;
		}
		public static Powerup CreatePlasmaBallBonus(Vector3 position, int count)
		{
			Powerup retVal = new Powerup();
			FaceTexture texture;
			switch(count)
			{
				case 2:
					texture = TextureFactory.PlasmaBallBonusX2;
					break;
				default:
					texture = TextureFactory.PlasmaBallBonusX1;
					break;
			}
			retVal.PowerupType = PowerupType.PlasmaBall;
			retVal.Count = count;
			CreateSphere(retVal, position, 2, texture);
			retVal.Child.IsBillboard = false;
			AddPowerupOuterRing(retVal, 3, TextureFactory.OuterBonus);
			return retVal;
		}
		/// <summary>
		/// The scale maps the texture width to the ring's diameter. For example, radius 3 on a
		/// 64-pixel texture gives −6/64 = −0.09375. Powerup.Update replaces this scale on its first
		/// call.
		/// </summary>
		public static void AddPowerupOuterRing(Powerup powerup, double radius, FaceTexture texture)
		{
			Image image = new Image();
			image.Source = new BitmapImage(new Uri("images/" + texture.TextureName, UriKind.Relative));
			image.Width = texture.Width;
			image.Height = texture.Height;
			image.Stretch = Stretch.None;
			Face face = new Face(image, false);
			double scale = -((radius * 2) / texture.Width);
			face.TransformedPoints[0] = new Vector3();
			face.IsBillboard = false;
			face.SetPosition(0, 0, 0);
			face.SetScale(scale);
			face.SetRotation(0, 0, 0);
			powerup.Outer = face;
		}
		#endregion
		/// <summary>
		/// Faces are built in a fixed order: 0 at −Z, 1 at +Z, 2 at −X, 3 at +X, 4 at +Y, 5 at −Y.
		/// Box and ConnectingLine rely on these indices.
		/// </summary>
		public static Box Create(Vector3 position, double width, double height, double depth, FaceTexture[] textures, ObjectDimensions dimensions = ObjectDimensions.Normal)
		{
			Box body = new Box();

			double hwidth = width * 0.5;
			double hheight = height * 0.5;
			double hdepth = depth * 0.5;

			double[] scalex = new double[6];
			double[] scaley = new double[6];
			double[] scalez = new double[6];

			for(int i = 0; i < 6; i++)
			{
				Face face;
				if (textures[i].TextureName.Length > 0) // If URI has specified, use that. Else use texture.
				{
					Image image = new Image();
					image.Source = new BitmapImage(new Uri("images/" + textures[i].TextureName, UriKind.Relative));
					image.Width = textures[i].Width;
					image.Height = textures[i].Height;
					image.Stretch = Stretch.None;
					face = new Face(image, true);
				}
				else
				{
					face = new Face(textures[i].Texture, true);
				}

				body.Children.Add(face);

				// Converts texture pixels to world units. For example, width 50 on a 64-pixel
				// texture gives 0.78125. The Y factor is negated, which flips the image
				// vertically.
				scalex[i] = width / textures[i].Width;
				scaley[i] = -(height / textures[i].Height);
				scalez[i] = depth / textures[i].Height;
			}
			//0
			body.Children[0].SetPosition(0, 0, -hdepth);
			// Each face is moved half the box size along its axis and turned to face outward, with
			// its normal set to match for culling and shading.
			body.Children[0].SetScale(scalex[0], scaley[0], scalez[0]);
			body.Children[0].Normal = new Vector3(0, 0, -1);
			//1
			body.Children[1].SetPosition(0, 0, hdepth);
			body.Children[1].SetScale(scalex[1], scaley[1], scalez[1]);
			body.Children[1].SetRotation(0, 180, 0);
			body.Children[1].Normal = new Vector3(0, 0, 1);
			//2
			body.Children[2].SetPosition(-hwidth, 0, 0);
			// Faces 2 and 3 are turned 90° or 270° about Y. For shapes other than Tall, their X
			// scale is the depth-based factor.
			if (dimensions == ObjectDimensions.Tall)
			{
				body.Children[2].SetScale(scalex[2], scaley[2], scalez[2]);
			}
			else
			{
				body.Children[2].SetScale(scalez[2], scaley[2], scalex[2]);
			}
			body.Children[2].SetRotation(0, 90, 0);
			body.Children[2].Normal = new Vector3(-1, 0, 0);
			//3
			body.Children[3].SetPosition(hwidth, 0, 0);
			if (dimensions == ObjectDimensions.Tall)
			{
				body.Children[3].SetScale(scalex[3], scaley[3], scalez[3]);
			}
			else
			{
				body.Children[3].SetScale(scalez[3], scaley[3], scalex[3]);
			}
			body.Children[3].SetRotation(0, 270, 0);
			body.Children[3].Normal = new Vector3(1, 0, 0);
			//4
			body.Children[4].SetPosition(0, hheight, 0);
			// Tall shapes swap the Y and Z factors for the faces that are turned −90° about X.
			if(dimensions == ObjectDimensions.Tall)
			{
				body.Children[4].SetScale(scalex[4], scalez[4], scaley[4]);
			}
			else
			{
				body.Children[4].SetScale(scalex[4], scaley[4], scalez[4]);
			}
			body.Children[4].SetRotation(-90, 0, 0);
			body.Children[4].Normal = new Vector3(0, 1, 0);
			//5
			body.Children[5].SetPosition(0, -hheight, 0);
			// Face 5 gets the same scaling rule as face 4.
			if (dimensions == ObjectDimensions.Tall)
			{
				body.Children[5].SetScale(scalex[5], scalez[5], scaley[5]);
			}
			else
			{
				body.Children[5].SetScale(scalex[5], scaley[5], scalez[5]);
			}
			body.Children[5].SetRotation(-90, 0, 0);
			body.Children[5].Normal = new Vector3(0, -1, 0);
			// Define the body size
			body.SetHalfSize(width * 0.5, height * 0.5, depth * 0.5);

			// Set the body to remaining parameters
			body.Body = new RigidBody();
			body.Body.Position = position;
			body.Body.Orientation = new Quaternion(1, 0, 0, 0);
			body.Body.Velocity = new Vector3(0, 0, 0);
			body.Body.Rotation = new Vector3(0, 0, 0);
			body.Body.Mass = 20;

			// Built for mass 20 to match the mass set above, so the two values must change
			// together.
			Matrix3 it = new Matrix3();
			it.SetBlockInertiaTensor(body.HalfSize, 20);
			body.Body.SetInertiaTensor(it);


			body.Body.SetDamping(0.5, 0.5);

			// Derived data is computed before CalculateInternals so the collision box starts at
			// the body's position before the first frame.
			body.Body.CalculateDerivedData();
			body.CalculateInternals();

			// Gravity acts only on Y.
			body.Body.Acceleration = new Vector3(0, Common.Gravity, 0);
			body.Body.SetAwake(true);
			body.Body.SetCanSleep(true);
			return body;
		}
		#region spheres
		/// <summary>
		/// Fills an existing object so subclasses such as Powerup can share this setup. The face is
		/// a billboard by default, and callers may change that and the mass afterward. The inertia
		/// tensor is a fixed diagonal of 5 whatever the mass.
		/// </summary>
		public static Sphere CreateSphere(Sphere sphere, Vector3 position, double radius, FaceTexture texture)
		{
			double scale = -((radius * 2) / texture.Width);
			Image image = new Image();
			image.Source = new BitmapImage(new Uri("images/" + texture.TextureName, UriKind.Relative));
			image.Width = texture.Width;
			image.Height = texture.Height;
			image.Stretch = Stretch.None;
			Face face = new Face(image, false);
			face.TransformedPoints[0] = new Vector3();
			face.IsBillboard = true;
			face.SetPosition(0, 0, 0);
			face.SetScale(scale);
			face.SetRotation(0, 0, 0);
			sphere.Child = face;
			sphere.Body = new RigidBody();
			sphere.Radius = radius;
			sphere.Body.Position = position;
			sphere.Body.Velocity = new Vector3(0, 0, 0);
			sphere.Body.Mass = 10;
			sphere.Body.SetDamping(0.5, 0.5);

			Matrix3 it = new Matrix3();
			it.SetDiagonal(5, 5, 5);
			sphere.Body.SetInertiaTensor(it);

			sphere.Body.Acceleration = new Vector3(0, Common.Gravity, 0);
			sphere.Body.SetCanSleep(true);
			sphere.Body.SetAwake(true);
			return sphere;
		}
		#endregion
		/// <summary>
		/// Builds a flat face only, with no rigid body. It is laid flat by a −90° turn about X and
		/// its scale is width / tWidth, negated.
		/// </summary>
		public static Face CreatePlane(Vector3 position, double width, double depth, string texture, double tWidth, double tHeight)
		{
			double scale = -(width / tWidth);

			Image image = new Image();
			image.Source = new BitmapImage(new Uri("images/" + texture, UriKind.Relative));
			image.Width = tWidth;
			image.Height = tHeight;
			image.Stretch = Stretch.None;

			Face face = new Face(image, false);
			face.SetPosition(position.X, position.Y, position.Z);
			face.SetScale(scale);
			face.SetRotation(-90, 0, 0);
			face.Normal = new Vector3(0, 1, 0);
			return face;
		}
	}
}
