// Stand-in for the CreamX game engine's scene loading: reads a scene file in the format that the
// studio's SessionData.SaveData writes, every element of it, creating the components it names from
// the assemblies given. Numbers are read in the current culture, as they are written.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using CreamX.Components;
using CreamXEngine.Components;
using CreamXEngine.Content;
using CreamXEngine.Core;
using CreamXEngine.Engine.Core;
using CreamXEngine.Engine.Core.Animated;
using CreamXEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CreamXEngine.GameEngine
{
    public class CreamXGameEngine
    {
        public static CreamXSceneData LoadSceneStatic(string file, List<Assembly> assemblies)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            XmlElement root = document.DocumentElement;
            CreamXSceneData data = new CreamXSceneData();

            data.ContentRoot = root["ContentRoot"].GetAttribute("value");
            data.Camera.Position = ReadVector(root["Camera2D"]["Position"]);
            data.Camera.Size = ReadVector(root["Camera2D"]["Size"]);

            foreach (XmlElement node in root["MaterialObjects"].ChildNodes)
            {
                data.Materials.Add(new CreamXMaterial { Name = node.GetAttribute("name"), MaterialFilename = node["TextureFile"].InnerText });
            }

            XmlElement tileMap = root["TileMap"];
            if (tileMap.HasChildNodes)
            {
                CreamXTileSet tileSet = new CreamXTileSet();
                tileSet.Material = data.GetMaterial(ReadRef(tileMap["Material"]));
                tileSet.TilesX = int.Parse(tileMap["Tiles"]["X"].InnerText);
                tileSet.TilesY = int.Parse(tileMap["Tiles"]["Y"].InnerText);
                tileSet.TileCutSizeX = int.Parse(tileMap["TileCutSize"]["X"].InnerText);
                tileSet.TileCutSizeY = int.Parse(tileMap["TileCutSize"]["Y"].InnerText);
                tileSet.TileDisplaySize = ReadVector(tileMap["TileDisplaySize"]);
                tileSet.TileData = tileMap["TileData"].InnerText;
                data.TileSets.Add(tileSet);
            }

            foreach (XmlElement node in root["AnimationData"].ChildNodes)
            {
                AnimationInfo animation = new AnimationInfo();
                animation.Name = node.GetAttribute("name");
                animation.TileCols = int.Parse(node["Cols"].InnerText);
                animation.TileRows = int.Parse(node["Rows"].InnerText);
                animation.SizeX = int.Parse(node["SizeX"].InnerText);
                animation.SizeY = int.Parse(node["SizeY"].InnerText);
                animation.FrameCount = int.Parse(node["FrameCount"].InnerText);
                animation.AnimationSpeed = float.Parse(node["AnimationSpeed"].InnerText);
                animation.CurrentFrame = int.Parse(node["CurrentFrame"].InnerText);
                animation.StartFrame = int.Parse(node["StartFrame"].InnerText);
                animation.EndFrame = int.Parse(node["EndFrame"].InnerText);
                data.AnimationData.Add(animation);
            }

            foreach (XmlElement node in root["ObjectData"].ChildNodes)
            {
                CreamXObject obj = node.Name == "AnimatedObject" ? new CreamXAnimatedObject() : new CreamXObject();
                obj.Name = node["Name"].InnerText;
                obj.Scale = float.Parse(node["Scale"].InnerText);
                obj.Position = ReadVector(node["Position"]);
                obj.Origin = ReadVector(node["Origin"]);
                obj.FlipX = bool.Parse(node["FlipX"].InnerText);
                obj.FlipY = bool.Parse(node["FlipY"].InnerText);
                obj.Template = bool.Parse(node["Template"].InnerText);
                obj.Layer = int.Parse(node["Layer"].InnerText);
                obj.Rotation = float.Parse(node["Rotation"].InnerText);
                obj.Visible = bool.Parse(node["Visible"].InnerText);
                obj.Color = ReadColor(node["Color"].InnerText);
                // Only template objects carry their type flags and mounted objects.
                if (node["ObjectTypeAsVal"] != null)
                    obj.ObjectTypeFlags = int.Parse(node["ObjectTypeAsVal"].InnerText);
                if (obj is CreamXAnimatedObject)
                {
                    string animationName = ReadRef(node["AnimationInfo"]);
                    ((CreamXAnimatedObject)obj).Animation = data.AnimationData.Find(a => a.Name == animationName);
                }
                obj.Material = data.GetMaterial(ReadRef(node["Material"]));
                if (node["MountedObjects"] != null)
                {
                    foreach (XmlElement mount in node["MountedObjects"].ChildNodes)
                    {
                        MountedObject mounted = new MountedObject();
                        mounted.ObjectRef = mount["Object"].GetAttribute("objectRef");
                        mounted.SnapToMount = bool.Parse(mount["SnapToMount"].InnerText);
                        mounted.MountPoint = new MountPoint { Name = mount["MountPoint"].InnerText };
                        mounted.InheritVisibility = bool.Parse(mount["InheritVisibility"].InnerText);
                        obj.MountedObjects.Add(mounted);
                    }
                }
                foreach (XmlElement componentNode in node["Components"].ChildNodes)
                {
                    obj.Components.Add(ReadComponent(componentNode, assemblies));
                }
                (obj.Template ? data.TemplateObjects : data.Objects).Add(obj);
            }
            return data;
        }

        /// <summary>
        /// The element's name is the component type's full name; each child sets the property of
        /// its name from its value attribute, an enum through the type named in its type attribute.
        /// </summary>
        static CreamXComponent ReadComponent(XmlElement node, List<Assembly> assemblies)
        {
            Type type = FindType(node.Name, assemblies);
            CreamXComponent component = (CreamXComponent)Activator.CreateInstance(type);
            foreach (XmlElement propertyNode in node.ChildNodes)
            {
                PropertyInfo prop = type.GetProperty(propertyNode.Name);
                string value = propertyNode.GetAttribute("value");
                if (propertyNode.HasAttribute("type"))
                    prop.SetValue(component, Enum.Parse(FindType(propertyNode.GetAttribute("type"), assemblies), value), null);
                else
                    prop.SetValue(component, Convert.ChangeType(value, prop.PropertyType), null);
            }
            return component;
        }

        static Type FindType(string fullName, List<Assembly> assemblies)
        {
            foreach (Assembly assembly in assemblies)
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                    return type;
            }
            throw new TypeLoadException("No assembly given holds " + fullName);
        }

        static string ReadRef(XmlElement node)
        {
            return node.HasAttribute("Ref") ? node.GetAttribute("Ref") : null;
        }

        static Vector2 ReadVector(XmlElement node)
        {
            return new Vector2(float.Parse(node["X"].InnerText), float.Parse(node["Y"].InnerText));
        }

        /// <summary>
        /// Parses what Color.ToString writes, such as "{R:255 G:128 B:0 A:255}".
        /// </summary>
        static Color ReadColor(string text)
        {
            string[] parts = text.Trim('{', '}').Split(' ');
            return new Color(byte.Parse(parts[0].Substring(2)), byte.Parse(parts[1].Substring(2)), byte.Parse(parts[2].Substring(2)), byte.Parse(parts[3].Substring(2)));
        }
    }
}
