/*
 * Ties a scene object to a body in a physics simulator that every instance of this component
 * shares, and that simulator is created with zero gravity. On registration it builds a circle body
 * from the object's bounding-sphere radius or a rectangle body from its display size. It can also
 * add matching collision geometry set up from the component's properties, and it seeds the body's
 * position and rotation from the object. Only the first instance constructed steps the shared
 * simulator. Every instance then copies its body's position and rotation back onto its scene
 * object, so the body drives the object. ApplyForce and ApplyTorque pass their input straight to
 * the body.
 */
using CreamXEngine.Core;
using CreamXEngine.Components;
using CreamXEngine;
using CreamXEngine.Engine.Attributes;
using CreamXEngine.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace CreamXComponentPack
{
    public enum PhysicsBody
    {
        Circle,
        Rectangle,
    }

    [CreamXComponent("FarseerPhysicsComponent")]
    public class FarseerPhysicsComponent : CreamXComponent
    {
        Geom rectangleGeom;
        /// <summary>
        /// Static, so bodies from every component live in one simulation, collide with each other
        /// and are stepped together.
        /// </summary>
        static PhysicsSimulator physicsSimulator = new PhysicsSimulator(new Vector2(0, 0));
        PhysicsBody _physicsBody;
        public Body rectangleBody;
        public bool _createGeometry;
        bool _collisionEnabled;
        bool _collisionResponseEnabled;
        float _frictionCoefficient;
        int _collisionGroup;
        bool isFirst = false;
        /// <summary>
        /// Static flag that is set once and never cleared, so only the first instance constructed
        /// in the process gets isFirst and steps the simulator.
        /// </summary>
        static bool _shouldUpdate = false;

        [CreamXComponentProperty("PhysicsBody")]
        public PhysicsBody PhysicsBody
        {
            get
            {
                return _physicsBody;
            }
            set
            {
                _physicsBody = value;
            }
        }

        [CreamXComponentProperty("CreateGeometry")]
        public bool CreateGeometry
        {
            get
            {
                return _createGeometry;
            }
            set
            {
                _createGeometry = value;
            }
        }

        [CreamXComponentProperty("CollisionEnabled")]
        public bool CollisionEnabled
        {
            get
            {
                return _collisionEnabled;
            }
            set
            {
                _collisionEnabled = value;
            }
        }

        [CreamXComponentProperty("CollisionResponseEnabled")]
        public bool CollisionResponseEnabled
        {
            get
            {
                return _collisionResponseEnabled;
            }
            set
            {
                _collisionResponseEnabled = value;
            }
        }

        [CreamXComponentProperty("FrictionCoefficient")]
        public float FrictionCoefficient
        {
            get
            {
                return _frictionCoefficient;
            }
            set
            {
                _frictionCoefficient = value;
            }
        }

        [CreamXComponentProperty("CollisionGroup")]
        public int CollisionGroup
        {
            get
            {
                return _collisionGroup;
            }
            set
            {
                _collisionGroup = value;
            }
        }


        /// <summary>
        /// The first instance constructed claims the role of stepping the shared simulator; later
        /// instances see the flag already set and leave isFirst false.
        /// </summary>
        public FarseerPhysicsComponent()
        {
            if (_shouldUpdate == false)
            {
                isFirst = true;
                _shouldUpdate = true;
            }
        }

        public override void OnRegister()
        {
            Enabled = true;
            // PhysicsBody, CreateGeometry and the collision properties must be set before this
            // runs, because the body and geometry are built only here. Both shapes use a mass of
            // 1.
            switch (PhysicsBody)
            {
                case PhysicsBody.Circle:
                    rectangleBody = BodyFactory.Instance.CreateCircleBody(physicsSimulator, this.SceneObject.GetBoundingSphere().Radius, 1);
                    if (CreateGeometry)
                        rectangleGeom = GeomFactory.Instance.CreateCircleGeom(physicsSimulator, rectangleBody, this.SceneObject.GetBoundingSphere().Radius, 24);
                    break;
                case PhysicsBody.Rectangle:
                    rectangleBody = BodyFactory.Instance.CreateRectangleBody(physicsSimulator, this.SceneObject.DisplayWidth, this.SceneObject.DisplayHeight, 1);
                    if (CreateGeometry)
                        rectangleGeom = GeomFactory.Instance.CreateRectangleGeom(physicsSimulator, rectangleBody, this.SceneObject.DisplayWidth, this.SceneObject.DisplayHeight);
                    break;
            }
            // rectangleGeom is assigned only when CreateGeometry is true, so the settings are
            // guarded by the same flag.
            if (CreateGeometry)
            {
                rectangleGeom.CollisionGroup = CollisionGroup;
                rectangleGeom.FrictionCoefficient = FrictionCoefficient;
                rectangleGeom.CollisionEnabled = CollisionEnabled;
                rectangleGeom.CollisionResponseEnabled = CollisionResponseEnabled;
            }
            // The body starts at the object's current pose. From then on, Update treats the body
            // as the source of truth.
            rectangleBody.Position = this.SceneObject.Position;
            rectangleBody.Rotation = this.SceneObject.Rotation;
            base.OnRegister();
        }

        public override void  Update(float elapsed)
        {
            // Because the step happens inside one instance's Update, any instance updated before
            // it in a frame copies the pose from the previous step.
            if (isFirst) physicsSimulator.Update(elapsed);

            // The positions are compared first, so SetPosition is skipped while the body has not
            // moved.
            if (SceneObject.Position != rectangleBody.Position)
            {
                SceneObject.SetPosition(rectangleBody.Position);
            }
            if (SceneObject.Rotation != rectangleBody.Rotation)
            {
                SceneObject.Rotation = rectangleBody.Rotation;
            }
            base.Update(elapsed);
        }

        public void ApplyForce(ref Vector2 force)
        {
            rectangleBody.ApplyForce(ref force);
        }

        public void ApplyTorque(float rotation)
        {
            rectangleBody.ApplyTorque(rotation);
        }

    }
}
