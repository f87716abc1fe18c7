// Stand-in for the Farseer physics library (FarseerGames.FarseerPhysics): a simulator that moves
// and turns its bodies from gravity and the forces and torques applied to them. Geoms and their
// collision settings are held but nothing collides.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics
{
    public class PhysicsSimulator
    {
        Vector2 _gravity;
        internal List<Body> Bodies = new List<Body>();
        internal List<Geom> Geoms = new List<Geom>();

        public PhysicsSimulator(Vector2 gravity)
        {
            _gravity = gravity;
        }

        public void Update(float dt)
        {
            foreach (Body body in Bodies)
            {
                body.Step(_gravity, dt);
            }
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics
{
    public class Body
    {
        public Vector2 Position;
        public float Rotation;
        internal float Mass;
        internal float MomentOfInertia;
        Vector2 _velocity;
        Vector2 _force;
        float _angularVelocity;
        float _torque;

        public void ApplyForce(ref Vector2 force)
        {
            _force.X += force.X;
            _force.Y += force.Y;
        }

        public void ApplyTorque(float torque)
        {
            _torque += torque;
        }

        internal void Step(Vector2 gravity, float dt)
        {
            _velocity.X += (gravity.X + _force.X / Mass) * dt;
            _velocity.Y += (gravity.Y + _force.Y / Mass) * dt;
            Position.X += _velocity.X * dt;
            Position.Y += _velocity.Y * dt;
            // A body of no size has no moment of inertia: without torque it does not turn.
            if (_torque != 0)
                _angularVelocity += _torque / MomentOfInertia * dt;
            Rotation += _angularVelocity * dt;
            _force = new Vector2(0, 0);
            _torque = 0;
        }
    }
}

namespace FarseerGames.FarseerPhysics.Collisions
{
    public class Geom
    {
        internal Body Body;
        public int CollisionGroup;
        public float FrictionCoefficient;
        public bool CollisionEnabled;
        public bool CollisionResponseEnabled;
    }
}

namespace FarseerGames.FarseerPhysics.Factories
{
    public class BodyFactory
    {
        public static readonly BodyFactory Instance = new BodyFactory();

        public Body CreateCircleBody(PhysicsSimulator simulator, float radius, float mass)
        {
            return Add(simulator, mass, mass * radius * radius / 2);
        }

        public Body CreateRectangleBody(PhysicsSimulator simulator, float width, float height, float mass)
        {
            return Add(simulator, mass, mass * (width * width + height * height) / 12);
        }

        static Body Add(PhysicsSimulator simulator, float mass, float momentOfInertia)
        {
            Body body = new Body { Mass = mass, MomentOfInertia = momentOfInertia };
            simulator.Bodies.Add(body);
            return body;
        }
    }

    public class GeomFactory
    {
        public static readonly GeomFactory Instance = new GeomFactory();

        /// <summary>
        /// Radius and edges are ignored here, as are width and height in CreateRectangleGeom, so a
        /// geom has no shape. Farseer builds a geom's vertices from these sizes.
        /// </summary>
        public Geom CreateCircleGeom(PhysicsSimulator simulator, Body body, float radius, int edges)
        {
            return Add(simulator, body);
        }

        public Geom CreateRectangleGeom(PhysicsSimulator simulator, Body body, float width, float height)
        {
            return Add(simulator, body);
        }

        static Geom Add(PhysicsSimulator simulator, Body body)
        {
            Geom geom = new Geom { Body = body };
            simulator.Geoms.Add(geom);
            return geom;
        }
    }
}
