/*
 * Drives the objects that chapter 2 level 8 holds, through the GameTest base. Each test starts the
 * scene, loads the level with Play and then sends host commands such as contact, tap and wait. It
 * then checks components, sprites, positions and velocities. The static helpers look objects up
 * again on every read, so they follow whatever the scene holds at that moment. Blocks come from
 * PlaceBlock, which needs a loaded level, and the glue and portal checks depend on tapping Go
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>J15: the level objects, which chapter 2 level 8 holds, driven by contacts and taps.</summary>
	public class LevelObjectTests : GameTest
	{
		/// <summary>
		/// The tag lookup runs on every read, so after the portal hides the player, later reads
		/// find it again at the exit rather than holding an old reference.
		/// </summary>
		static GameObject Player => GameObject.FindGameObjectWithTag("Player");
		static Rigidbody2D Body => Player.GetComponent<Rigidbody2D>();
		static GameObject Named(string name) => Host.Active(name);
		static PortalDriver[] Portals => Object.FindObjectsOfType<PortalDriver>();
		/// <summary>
		/// Rounds to one decimal place, so a sampled extreme of 1.97 compares equal to 2.
		/// </summary>
		static float R(float f) => (float)System.Math.Round(f, 1);

		/// <summary>A finger taps the world object where the camera shows it.</summary>
		void Tap(GameObject target)
		{
			// The world position is turned into screen pixels by the main camera, then cut to the
			// whole numbers the touch command is given.
			Vector3 at = Camera.main.WorldToScreenPoint(target.transform.position);
			Run("touch " + (int)at.x + " " + (int)at.y);
			Run("release");
			Run("wait 0.1");
		}

		[Fact]
		public void EachObjectDoesWhatItsDriverSaysOnAContactOrATap()
		{
			Start();
			Play(2, 8);
			// Exactly one PolygonCollider2D on the terrain may have three points; other colliders
			// on it may still exist.
			Assert.Single(Named("terrain").GetComponents<PolygonCollider2D>(), c => c.points.Length == 3);
			PointEffector2D bumper = Named("Bumper(Clone)").GetComponent<PointEffector2D>();
			SpriteRenderer fan = Named("Fan(Clone)").GetComponent<SpriteRenderer>();
			// The bumper must have switched state within two seconds, and its sprite alpha reports
			// that state: 1 when on, 0.5 when off.
			bool bumping = bumper.enabled;
			Run("wait 2");
			Assert.NotEqual(bumping, bumper.enabled);
			Assert.Equal(bumper.enabled ? 1f : 0.5f, bumper.GetComponent<SpriteRenderer>().color.a);
			var frames = new HashSet<string>();
			// Three samples 0.1 seconds apart must show exactly Fan1 and Fan2, so the fan changes
			// sprite within that window and never shows a third frame.
			for (int i = 0; i < 3; ++i, Run("wait 0.1")) frames.Add(fan.sprite.name);
			Assert.Equal(new[] { "Fan1", "Fan2" }, frames.OrderBy(f => f));

			PlaceBlock();
			GameObject block = GameObject.FindGameObjectWithTag("Block");
			Run("contact Glue(Clone) " + block.name);
			Run("contact MagnetPrefab(Clone) " + block.name);
			// Both contacts use the same block: the glue must end within 0.01 of it, its position
			// frozen, and the magnet must show its on sprite.
			Run("wait 0.5");
			Assert.True((Named("Glue(Clone)").transform.position - block.transform.position).magnitude < 0.01f);
			Assert.Equal(RigidbodyConstraints2D.FreezePosition, block.GetComponent<Rigidbody2D>().constraints);
			Assert.Equal("MagnetOn", Named("MagnetPrefab(Clone)").GetComponent<SpriteRenderer>().sprite.name);

			Run("tap btnGo");
			Run("animate Player(Clone) exit Wave");
			Run("wait 0.5");
			// The 45 degree trampoline turns the walk (3, 0) into (0, 3), doubled.
			Run("contact Player(Clone) Trampoline(Clone)");
			Assert.Equal(6f, Body.velocity.y, 3);
			// The glove must cancel the upward 6 the trampoline gave and leave horizontal speed
			// under 1.
			Run("contact Player(Clone) BoxingGlove(Clone)");
			Assert.Equal(0f, Body.velocity.y);
			Assert.True(Body.velocity.x < 1f);

			// The tap replaces the dynamite with an explosion whose effector is off by 0.5 seconds
			// and which is gone by 1.1 seconds.
			Tap(Named("Dynamite(Clone)"));
			Assert.Null(Named("Dynamite(Clone)"));
			GameObject explosion = Named("Explosion(Clone)");
			Run("wait 0.5");
			Assert.False(explosion.GetComponent<PointEffector2D>().enabled);
			Run("wait 0.6");
			Assert.Null(Named("Explosion(Clone)"));

			// Entering the portal removes Player(Clone) from the active objects; a second later
			// the player stands on the exit, moving up at 3 and grounded.
			Run("contact Player(Clone) PortalPrefab(Clone)");
			Assert.Null(Named("Player(Clone)"));
			Run("wait 1");
			Assert.Equal(Portals.Single(p => p.Type == PortalType.EXIT).transform.position, Player.transform.position);
			Assert.Equal(3f, Body.velocity.y, 3);
			Assert.True(Player.GetComponent<GroundDetection>().Grounded);

			// Falling onto the pig pushes the player back up with a force of 300 for one step.
			Player.transform.position = Named("Pig(Clone)").transform.position + Vector3.up * 1.5f;
			Body.velocity = new Vector2(0f, -5f);
			Run("contact Player(Clone) Pig(Clone)");
			// The pig contact must turn a fall at 5 into a rise at 1, a change of 6.
			Assert.Equal(1f, Body.velocity.y, 3);
			Assert.True(Named("Pig(Clone)").GetComponentInChildren<ParticleSystem>().isPlaying);

			// The cloud must move within 0.3 seconds yet stay between heights 5.5 and 6.5.
			Transform cloud = Named("Cloud(Clone)").transform;
			float height = cloud.position.y;
			Run("wait 0.3");
			Assert.NotEqual(height, cloud.position.y);
			Assert.InRange(cloud.position.y, 5.5f, 6.5f);
		}

		[Fact]
		public void AnEntrancePairsWithTheFirstExitOfItsIdAndOnlyAPairedEntranceTeleports()
		{
			Start();
			Play(2, 8);
			// Single requires the level to hold one entrance and one exit before the extra portals
			// exist; an entrance is pure red, an exit dark red at 0.66.
			PortalDriver entrance = Portals.Single(p => p.Type == PortalType.ENTRANCE), exit = Portals.Single(p => p.Type == PortalType.EXIT);
			Assert.Equal(Color.red, entrance.GetComponent<SpriteRenderer>().color);
			Assert.Equal(new Color(0.66f, 0f, 0f), exit.GetComponent<SpriteRenderer>().color);

			// lateExit is a second exit for id 1, made after the level's portals, and loneEntrance
			// is an id 2 entrance that the test gives no exit.
			foreach (var (name, id, type) in new[] { ("lateExit", 1, PortalType.EXIT), ("loneEntrance", 2, PortalType.ENTRANCE) })
			{
				var portal = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Prefabs/PortalPrefab"), new Vector3(-14, -5, 0), Quaternion.identity);
				portal.name = name;
				portal.GetComponent<PortalDriver>().PairID = id;
				portal.GetComponent<PortalDriver>().Type = type;
			}
			PlaceBlock();
			Run("tap btnGo");
			Assert.Equal(Color.clear, Named("loneEntrance").GetComponent<SpriteRenderer>().color);
			Vector3 start = Player.transform.position;
			// Neither extra portal moves the player, while the level's own entrance still leads to
			// the exit found before lateExit existed.
			foreach (string portal in new[] { "loneEntrance", "lateExit" })
			{
				Run("contact Player(Clone) " + portal);
				Run("wait 1");
				Assert.Equal(start, Player.transform.position);
			}
			Run("contact Player(Clone) PortalPrefab(Clone)");
			Run("wait 1");
			Assert.Equal(exit.transform.position, Player.transform.position);
		}

		[Fact]
		public void GlueHoldsOneBlockUntilTheStateChanges()
		{
			Start();
			Play(2, 8);
			PlaceBlock();
			foreach (string command in new[] { "tap btnSlot3", "touch 700 300", "drag 700 300 700 500", "release", "wait 1" })
				Run(command);
			// Slot 3's block goes in at a different x from slot 1's, giving two blocks, and the
			// tag search order decides which one counts as first.
			GameObject[] blocks = GameObject.FindGameObjectsWithTag("Block");
			Assert.Equal(2, blocks.Length);
			Rigidbody2D first = blocks[0].GetComponent<Rigidbody2D>(), second = blocks[1].GetComponent<Rigidbody2D>();
			// While building, glue that holds the first block ignores the second; after Go, the
			// same contact freezes the second.
			Run("contact Glue(Clone) " + first.name);
			Run("contact Glue(Clone) " + second.name);
			Run("wait 0.5");
			Assert.Equal((RigidbodyConstraints2D.FreezePosition, RigidbodyConstraints2D.None), (first.constraints, second.constraints));

			Run("tap btnGo");
			Run("contact Glue(Clone) " + second.name);
			Run("wait 0.5");
			Assert.Equal(RigidbodyConstraints2D.FreezePosition, second.constraints);
		}

		[Fact]
		public void APlatformMovesAlongItsTypesAxisAroundItselfOrFromItsPlaceInTheWorld()
		{
			Start();
			Play(2, 8);
			PlatformDriver[] platforms = Object.FindObjectsOfType<PlatformDriver>();
			// The platforms are told apart by their parent's world x: 0 for the horizontal one, 3
			// for the vertical one.
			Transform horizontal = platforms.Single(p => p.transform.parent.position.x == 0).transform;
			Transform vertical = platforms.Single(p => p.transform.parent.position.x == 3).transform;
			var xs = new List<float>();
			var ys = new List<float>();
			// Over 80 steps of 0.1 seconds the off axis must never move, and the rounded ranges
			// must come out as local x from -2 to 2 and world y from -4 to -3.
			for (int i = 0; i < 80; ++i)
			{
				Run("wait 0.1");
				Assert.Equal((0f, 3f), (horizontal.localPosition.y, vertical.position.x));
				xs.Add(horizontal.localPosition.x);
				ys.Add(vertical.position.y);
			}
			Assert.Equal((-2f, 2f, -4f, -3f), (R(xs.Min()), R(xs.Max()), R(ys.Min()), R(ys.Max())));
		}

		[Fact]
		public void AMarkerInAScaledLevelSpawnsItsObjectWithItsOwnScale()
		{
			Start();
			// Scaling the level prefab by 2 before Play must not reach the spawned objects, which
			// keep a scale of one.
			Resources.Load<GameObject>("levels/stage2/level2_8").transform.localScale = new Vector3(2f, 2f, 1f);
			Play(2, 8);
			foreach (string name in new[] { "Trampoline(Clone)", "MagnetPrefab(Clone)", "PlatformPrefab(Clone)" })
				Assert.Equal(Vector3.one, Named(name).transform.localScale);
		}
	}
}
