/*
 * Tests the component pack without an engine loop. Each test builds objects in code and registers
 * them into a CreamXSceneData, which gives every component its SceneObject and scene. It then
 * calls Update directly with chosen elapsed times and checks the effects. Pads and keyboard are
 * set through the stubs' static SetState. The static OnKilled handler is saved and restored, so
 * other code sees its previous value.
 */
using System.Collections.Generic;
using CreamXComponentPack;
using CreamXEngine.Core;
using CreamXEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class ComponentTests
    {
        [Fact]
        public void EmitterClonesItsTemplateAtItsPositionEachRateUpToCount()
        {
            CreamXSceneData scene = new CreamXSceneData();
            HealthComponent templateHealth = new HealthComponent { Health = 4 };
            scene.TemplateObjects.Add(new CreamXObject { Name = "Bullet", Template = true, Components = { templateHealth } });
            EmitterComponent emitter = new EmitterComponent { ObjectToEmit = "Bullet", Rate = 0.5f, Count = 2 };
            CreamXObject ship = new CreamXObject { Name = "Ship", Position = new Vector2(5, 7), Components = { emitter } };
            scene.RegisterObject(ship);

            // With Rate 0.5 no clone is expected after 0.5 s. After a further 0.1 s, 0.6 s in all,
            // one clone is expected, so the total has to pass the rate.
            emitter.Update(0.5f);
            Assert.Single(scene.Objects);
            emitter.Update(0.1f);
            Assert.Equal(2, scene.Objects.Count);
            CreamXObject bullet = scene.Objects[1];
            Assert.Equal("Bullet", bullet.Name);
            Assert.False(bullet.Template);
            // The clone is expected at the ship's position, not at the template's default of 0, 0.
            Assert.True(bullet.Position == new Vector2(5, 7));
            HealthComponent bulletHealth = (HealthComponent)bullet.Components[0];
            // CreateClone makes new component instances and copies only the marked property
            // values. RegisterObject then points each copy at the clone.
            Assert.NotSame(templateHealth, bulletHealth);
            Assert.Equal(4, bulletHealth.Health);
            Assert.Same(bullet, bulletHealth.SceneObject);

            ship.SetPosition(new Vector2(9, 9));
            // Five updates of 0.6 s would pass the rate five times, but only one more object is
            // expected, because Count 2 caps the emitted clones at two.
            for (int i = 0; i < 5; i++)
                emitter.Update(0.6f);
            Assert.Equal(3, scene.Objects.Count);
            // The second clone takes the position the ship has when it is emitted, after the move
            // to 9, 9.
            Assert.True(scene.Objects[2].Position == new Vector2(9, 9));
        }

        /// <summary>
        /// The first FarseerPhysicsComponent made in a process steps the shared simulator, so this
        /// test makes the only one in the test process.
        /// </summary>
        [Fact]
        public void PhysicsBodyTakesObjectSizeAndPositionAndMovesItsObject()
        {
            FarseerPhysicsComponent physics = new FarseerPhysicsComponent { PhysicsBody = PhysicsBody.Rectangle };
            CreamXObject box = new CreamXObject { Position = new Vector2(10, 20), DisplayWidth = 3, DisplayHeight = 4, Components = { physics } };
            new CreamXSceneData().RegisterObject(box);
            // The body is expected to take the object's position as soon as the object is
            // registered.
            Assert.True(physics.rectangleBody.Position == new Vector2(10, 20));

            Vector2 force = new Vector2(2, 0);
            physics.ApplyForce(ref force);
            // A 3 by 4 rectangle of mass 1 has a moment of inertia of 25/12.
            physics.ApplyTorque(25f / 12);
            // With mass 1 and dt 1, the force of 2 gives velocity 2 and moves X from 10 to 12. The
            // torque over the same moment gives angular velocity 1 and so rotation 1. Y staying at
            // 20 needs the shared simulator's gravity to be zero.
            physics.Update(1);
            Assert.True(box.Position == new Vector2(12, 20));
            Assert.Equal(1, box.Rotation, 4);
        }

        [Fact]
        public void HealthBleedsTakesHitsAndReportsTheKill()
        {
            HealthComponent health = new HealthComponent { Health = 10, MinHealth = 0, BleedHealth = true, BleedRate = 2 };
            CreamXObject ship = new CreamXObject { Name = "Ship", Components = { health } };
            CreamXObject rock = new CreamXObject { Name = "Rock" };
            new CreamXSceneData().RegisterObject(ship);
            List<string> kills = new List<string>();
            // OnKilled is static and shared with every HealthComponent, so it is put back in
            // finally even when an assert fails.
            OnKilledHandler previous = HealthComponent.OnKilled;
            HealthComponent.OnKilled = (obj, killedBy) => kills.Add(obj.Name + " by " + killedBy.Name);
            try
            {
                // Bleeding 2 per second for 0.5 s takes Health from 10 to 9.
                health.Update(0.5f);
                Assert.Equal(9, health.Health);

                // A handler that sets dodamage to false cancels the hit, so Health stays at 9.
                health.OnHit = (CreamXObject by, ref bool dodamage) => dodamage = false;
                health.Hit(5, rock);
                Assert.Equal(9, health.Health);
                health.OnHit = null;
                // The hit of 8 takes Health from 9 to 1, above MinHealth 0. Update(0) bleeds
                // nothing, so no kill is expected yet.
                health.Hit(8, rock);
                health.Update(0);
                Assert.False(ship.MarkForDelete);
                Assert.Empty(kills);

                // A further 0.5 s bleeds the last 1 down to MinHealth 0. That is expected to kill
                // the ship, mark its object for delete and report the rock that last hit it.
                health.Update(0.5f);
                Assert.True(health.IsDead);
                Assert.True(ship.MarkForDelete);
                Assert.Equal(new[] { "Ship by Rock" }, kills);
            }
            finally
            {
                HealthComponent.OnKilled = previous;
            }
        }

        [Fact]
        public void PlayerControllerReadsItsPadAndTheKeyboard()
        {
            PlayerControllerComponent controller = new PlayerControllerComponent { PlayerNumber = 2 };
            new CreamXSceneData().RegisterObject(new CreamXObject { Components = { controller } });
            // The player number is expected to stay fixed once the component is registered, so
            // setting it to 5 afterwards has no effect.
            controller.PlayerNumber = 5;
            Assert.Equal(2, controller.PlayerNumber);

            // Pad One holds B, but player number 2 reads pad Two, which holds only A. So B must
            // not count as a new press.
            GamePad.SetState(PlayerIndex.One, new GamePadState(new Vector2(0, 0), new Vector2(0, 0), Buttons.B));
            GamePad.SetState(PlayerIndex.Two, new GamePadState(new Vector2(0.5f, -1), new Vector2(1, 0), Buttons.A));
            Keyboard.SetState(new KeyboardState(Keys.Space));
            controller.Update(0.1f);
            Assert.True(controller.IsNewButtonPress(Buttons.A));
            Assert.False(controller.IsNewButtonPress(Buttons.B));
            Assert.True(controller.LeftStickVector == new Vector2(0.5f, -1));
            Assert.True(controller.RightStickVector == new Vector2(1, 0));
            Assert.True(controller.IsKeyDown(Keys.Space));
            Assert.False(controller.IsKeyDown(Keys.Left));

            // The same pad state on the next update leaves A held but no longer new, since a new
            // press needs A to have been up in the previous update.
            controller.Update(0.1f);
            Assert.False(controller.IsNewButtonPress(Buttons.A));
        }
    }
}
