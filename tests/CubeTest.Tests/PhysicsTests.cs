/*
 * Tests the physics engine in two ways. Some tests start a GameRun, begin a level and advance it
 * with Plugin.Frames. Others build bodies with the Body and Box helpers and move them with
 * Integrate, or with Run, which integrates every body, gathers contacts against a floor plane and
 * against each other, then resolves them. The assertions check sleep, resting heights, contact
 * pushes, a spring's hang and swing, accumulated rotation and an up-down block's motion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CubeTest.Components;
using Tornado;
using Xunit;

namespace CubeTest.Tests
{
	/// <summary>
	/// The physics rules the levels rest on: sleep, contacts, springs and counted turns.
	/// </summary>
	public class PhysicsTests
	{
		[Fact]
		public void StackAtRestStaysAsleepAndInPlace()
		{
			using (GameRun run = new GameRun())
			{
				run.Begin(1);
				List<double> heights = run.Cubes.Select(c => c.Body.Position.Y).ToList();
				Plugin.Frames(300);
				Assert.All(run.Cubes, c => Assert.False(c.Body.IsAwake));
				Assert.Equal(heights, run.Cubes.Select(c => c.Body.Position.Y));
			}
		}

		[Fact]
		public void SleepKeepsStillBodiesStillAndSpareBodiesThatCannotSleep()
		{
			RigidBody body = Body(new Vector3(0, 10, 0), 10);
			// With sleep disabled, SetAwake(false) has no effect, so the body is still awake.
			body.SetCanSleep(false);
			body.SetAwake(false);
			Assert.True(body.IsAwake);

			body.SetCanSleep(true);
			// A sleeping body is not moved by Integrate: gravity is still set, yet Y stays exactly
			// 10.
			body.SetAwake(false);
			body.Integrate(0.005);
			Assert.Equal(10, body.Position.Y);

			// With no acceleration and no velocity, the body should fall asleep by itself; the
			// loop allows at most 2000 steps of 0.005 (10 time units) and stops as soon as it
			// sleeps.
			body.Acceleration = new Vector3();
			body.SetAwake(true);
			body.Integrate(0.005);
			Assert.True(body.IsAwake);
			for (int i = 0; i < 2000 && body.IsAwake; i++)
			{
				body.Integrate(0.005);
			}
			Assert.False(body.IsAwake);
		}

		[Fact]
		public void ContactsRestBoxesAndBallsAndABallKnocksABox()
		{
			// The boxes have half size 4, so the stone rests on the floor at Y 4 with its top at
			// 8, and the crate settles on that top at 8 + 4 = 12; the ball of radius 1 rests at Y
			// 1. Precision 1 compares to one decimal place.
			CollisionBox stone = Box(new Vector3(0, 4, 0), 1000);
			CollisionBox crate = Box(new Vector3(0, 14, 0), 10);
			CollisionSphere ball = new CollisionSphere { Body = Body(new Vector3(20, 6, 0), 10), Radius = 1 };
			Run(new[] { stone, crate }, new[] { ball }, 400);
			Assert.Equal(4, stone.Body.Position.Y, 1);
			Assert.Equal(12, crate.Body.Position.Y, 1);
			Assert.Equal(1, ball.Body.Position.Y, 1);
			Assert.Equal(0, crate.Body.Position.X, 1);

			// The crate spans X -4..4 and Y 8..16, so a ball at Y 12 moving at +60 hits its side
			// and should push it past X 1.
			ball.Body.Position = new Vector3(-10, 12, 0);
			ball.Body.Velocity = new Vector3(60, 0, 0);
			ball.Body.SetAwake(true);
			Run(new[] { stone, crate }, new[] { ball }, 40);
			Assert.True(crate.Body.Position.X > 1);

			// The centres are 1.5 apart, under the radius sum of 2, so the spheres touch; at 2.5
			// apart they do not. CalculateInternals must run after each move so the test sees the
			// new position.
			CollisionSphere other = new CollisionSphere { Body = Body(new Vector3(21.5, 1, 0), 10), Radius = 1 };
			other.CalculateInternals();
			ball.Body.Position = new Vector3(20, 1, 0);
			ball.CalculateInternals();
			Assert.True(new IntersectionTests().SphereAndSphere(ball, other));
			other.Body.Position.X = 22.5;
			other.CalculateInternals();
			Assert.False(new IntersectionTests().SphereAndSphere(ball, other));
		}

		[Fact]
		public void HammerHangsOnItsSpringSwingsAndItsAnchorStaysUnderTheCeiling()
		{
			using (GameRun run = new GameRun())
			{
				run.Begin(4);
				Box anchor = run.Cubes[0];
				Box hammer = run.Cubes[1];
				Plugin.Frames(200);
				// 10 * 9.81 / 5 = 19.62, so the expected Y is 56 - 4 - 19.62 = 32.38, compared to
				// zero decimal places.
				Assert.Equal(56 - 4 - 10 * 9.81 / 5, hammer.Body.Position.Y, 0);

				// On every frame of the swing the hammer must stay awake, and the anchor's top (Y
				// + 4) must stay at or below 60.05. Because left starts at 0, left < -1 proves the
				// hammer swung back past the centre.
				hammer.Body.Velocity.X = 30;
				double right = 0;
				double left = 0;
				for (int i = 0; i < 200; i++)
				{
					Plugin.Frames(1);
					Assert.True(hammer.Body.IsAwake);
					Assert.True(anchor.Body.Position.Y + 4 <= 60.05);
					right = Math.Max(right, hammer.Body.Position.X);
					left = Math.Min(left, hammer.Body.Position.X);
				}
				Assert.True(right > 10);
				Assert.True(left < -1);
			}
		}

		[Fact]
		public void AWholeTurnAddsOneRevolutionOfAccumulatedRotation()
		{
			RigidBody body = Body(new Vector3(), 10);
			body.Acceleration = new Vector3();
			// This damping replaces the helper's 0.5, so the spin does not decay. 200 steps of
			// 0.005 at 2π per unit make exactly one turn, which adds 1440 to
			// AccumulatedRotation.Y.
			body.SetDamping(1, 1);
			body.Rotation = new Vector3(0, 2 * Math.PI, 0);
			for (int i = 0; i < 200; i++)
			{
				body.Integrate(0.005);
			}
			Assert.Equal(1440, body.AccumulatedRotation.Y, 0);
		}

		[Fact]
		public void UpAndDownBlockSpeedsUpByItsSpeedChangeAndTurnsAtItsBounds()
		{
			Box block = ObjectFactory.CreateStoneBlock(new Vector3(5, 96, 0), 8);
			// The block starts at 96 and moves 2, then 3, giving 98 and 101. A further step would
			// pass the 103 bound, and two steps later the block is at 100, so it has turned back.
			// X never changes.
			block.SetMovementUpDown(96, 103, 2, 1);
			block.Integrate(1);
			Assert.Equal(98, block.Body.Position.Y, 6);
			block.Integrate(1);
			Assert.Equal(101, block.Body.Position.Y, 6);
			block.Integrate(1);
			block.Integrate(1);
			Assert.Equal(100, block.Body.Position.Y, 6);
			Assert.Equal(5, block.Body.Position.X);
		}

		/// <summary>
		/// Builds an awake body under Common.Gravity with a 4-4-4 block inertia tensor and damping
		/// 0.5. CalculateDerivedData runs before return so the derived data matches the position.
		/// </summary>
		private static RigidBody Body(Vector3 position, double mass)
		{
			RigidBody body = new RigidBody { Position = position, Mass = mass, Acceleration = new Vector3(0, Common.Gravity, 0) };
			Matrix3 inertia = new Matrix3();
			inertia.SetBlockInertiaTensor(new Vector3(4, 4, 4), mass);
			body.SetInertiaTensor(inertia);
			body.SetDamping(0.5, 0.5);
			body.CalculateDerivedData();
			body.SetAwake(true);
			return body;
		}

		private static CollisionBox Box(Vector3 position, double mass)
		{
			CollisionBox box = new CollisionBox { Body = Body(position, mass) };
			// Half size 4 makes every box 8 tall, which is why a box on the floor rests at Y 4.
			box.SetHalfSize(4, 4, 4);
			return box;
		}

		/// <summary>
		/// Steps the bodies as GameWorld does: integrate, then contacts with the floor and each
		/// other, then resolve.
		/// </summary>
		private static void Run(CollisionBox[] boxes, CollisionSphere[] spheres, int frames)
		{
			// The floor is the plane Y = 0, facing up.
			CollisionPlane floor = new CollisionPlane { Direction = new Vector3(0, 1, 0), Offset = 0 };
			CollisionData data = new CollisionData(256) { Friction = 0.9, Restitution = 0.2, Tolerance = 0.1 };
			IntersectionTests tests = new IntersectionTests();
			ContactResolver resolver = new ContactResolver(2048, 0.01, 0.01);
			// Each frame is 24 steps of 0.005.
			for (int step = 0; step < frames * 24; step++)
			{
				// Every body is integrated and has its internals recalculated before any contact
				// test, so all tests use this step's transforms.
				foreach (CollisionPrimitive p in boxes.Cast<CollisionPrimitive>().Concat(spheres))
				{
					p.Body.Integrate(0.005);
					p.CalculateInternals();
				}
				// Clears the previous step's contacts, so none are resolved twice.
				data.Reset(256);
				for (int i = 0; i < boxes.Length; i++)
				{
					tests.BoxAndHalfSpace(boxes[i], floor, data);
					// Starting j at i + 1 tests each box pair once. Spheres are tested against
					// boxes and the floor, never against each other.
					for (int j = i + 1; j < boxes.Length; j++)
					{
						tests.BoxAndBox(boxes[i], boxes[j], data);
					}
					foreach (CollisionSphere sphere in spheres)
					{
						tests.BoxAndSphere(boxes[i], sphere, data);
					}
				}
				foreach (CollisionSphere sphere in spheres)
				{
					tests.SphereAndHalfSpace(sphere, floor, data);
				}
				resolver.ResolveContacts(data, 0.005);
			}
		}
	}
}
