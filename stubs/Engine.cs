// Stand-in for the CreamX game engine, which is not rebuilt here: the scene objects, components,
// attributes and scene data that the component pack and the studio use, and the scene's cloning and
// registering of objects.
using System;
using System.Collections.Generic;
using System.Reflection;
using CreamX.Components;
using CreamXEngine.Components;
using CreamXEngine.Content;
using CreamXEngine.Core;
using CreamXEngine.Engine.Attributes;
using CreamXEngine.Engine.Core.Animated;
using CreamXEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CreamXEngine.Engine.Attributes
{
    public class CreamXComponentAttribute : Attribute
    {
        public CreamXComponentAttribute(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; private set; }
    }

    public class CreamXComponentPropertyAttribute : Attribute
    {
        public CreamXComponentPropertyAttribute(string name)
        {
        }
    }
}

namespace CreamXEngine.Components
{
    public class CreamXComponent
    {
        public bool Enabled;
        public CreamXObject SceneObject;
        public CreamXSceneData CurrentScene;

        public virtual void OnRegister()
        {
        }

        public virtual void Update(float elapsed)
        {
        }
    }
}

namespace CreamXEngine.Content
{
    public class CreamXMaterial
    {
        public string Name;
        public string MaterialFilename;
    }
}

namespace CreamX.Components
{
    public class MountPoint
    {
        public string Name { get; set; }
    }

    public class MountedObject
    {
        public string ObjectRef;
        public bool SnapToMount;
        public MountPoint MountPoint;
        public bool InheritVisibility;
    }
}

namespace CreamXEngine.Core
{
    public class CreamXObject
    {
        public string Name;
        public float Scale;
        public Vector2 Position;
        public Vector2 Origin;
        public bool FlipX;
        public bool FlipY;
        public bool Template;
        public int Layer;
        public float Rotation;
        public bool Visible;
        public Color Color;
        public int ObjectTypeFlags;
        public CreamXMaterial Material;
        public List<MountedObject> MountedObjects = new List<MountedObject>();
        public List<CreamXComponent> Components = new List<CreamXComponent>();
        // Nothing measures textures here, so the display size is whatever is set.
        public float DisplayWidth;
        public float DisplayHeight;
        public bool MarkForDelete;

        public void SetPosition(Vector2 position)
        {
            Position = position;
        }

        public BoundingSphere GetBoundingSphere()
        {
            float radius = (float)Math.Sqrt(DisplayWidth * DisplayWidth + DisplayHeight * DisplayHeight) / 2;
            return new BoundingSphere { Center = Position, Radius = radius };
        }

        internal CreamXObject Copy()
        {
            return (CreamXObject)MemberwiseClone();
        }
    }
}

namespace CreamXEngine.Engine.Core.Animated
{
    public class AnimationInfo
    {
        public string Name;
        public int TileCols;
        public int TileRows;
        public int SizeX;
        public int SizeY;
        public int FrameCount;
        public float AnimationSpeed;
        public int CurrentFrame;
        public int StartFrame;
        public int EndFrame;
    }
}

namespace CreamXEngine.Engine.Core
{
    public class CreamXAnimatedObject : CreamXObject
    {
        public AnimationInfo Animation;
    }
}

namespace CreamXEngine.SceneGraph
{
    public class CreamXCamera
    {
        public Vector2 Position;
        public Vector2 Size;
    }

    public class CreamXTileSet
    {
        public CreamXMaterial Material;
        public int TilesX;
        public int TilesY;
        public int TileCutSizeX;
        public int TileCutSizeY;
        public Vector2 TileDisplaySize;
        public string TileData;
    }

    public class CreamXSceneData
    {
        public string ContentRoot;
        public CreamXCamera Camera = new CreamXCamera();
        public List<CreamXMaterial> Materials = new List<CreamXMaterial>();
        public List<CreamXTileSet> TileSets = new List<CreamXTileSet>();
        public List<AnimationInfo> AnimationData = new List<AnimationInfo>();
        public List<CreamXObject> TemplateObjects = new List<CreamXObject>();
        public List<CreamXObject> Objects = new List<CreamXObject>();

        public CreamXMaterial GetMaterial(string name)
        {
            return Materials.Find(m => m.Name == name);
        }

        /// <summary>
        /// Copies the named template object, with new instances of its components holding the same
        /// component property values. The clone is not registered.
        /// </summary>
        public CreamXObject CreateClone(string name)
        {
            CreamXObject template = TemplateObjects.Find(o => o.Name == name);
            CreamXObject clone = template.Copy();
            clone.Template = false;
            clone.MountedObjects = new List<MountedObject>(template.MountedObjects);
            clone.Components = new List<CreamXComponent>();
            foreach (CreamXComponent component in template.Components)
            {
                CreamXComponent copy = (CreamXComponent)Activator.CreateInstance(component.GetType());
                foreach (PropertyInfo prop in component.GetType().GetProperties())
                {
                    if (prop.IsDefined(typeof(CreamXComponentPropertyAttribute), true))
                        prop.SetValue(copy, prop.GetValue(component, null), null);
                }
                clone.Components.Add(copy);
            }
            return clone;
        }

        public void RegisterObject(CreamXObject obj)
        {
            Objects.Add(obj);
            foreach (CreamXComponent component in obj.Components)
            {
                component.SceneObject = obj;
                component.CurrentScene = this;
                component.OnRegister();
            }
        }
    }
}
