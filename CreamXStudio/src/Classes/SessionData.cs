/*
 * Keeps the editor's session state in one shared static instance: the loaded project settings, the
 * open scene, an image cache and a content builder. OpenProject loads the project settings and
 * OpenScene then loads a scene using them, and each sets its open flag. SaveProject saves the
 * project settings and then rebuilds the scene file by hand as XML from the in-memory scene data.
 * The XML has a CreamXSceneData root with ContentRoot, Camera2D, MaterialObjects, TileMap,
 * AnimationData and ObjectData sections, in that order. Components are written by reflecting over
 * their attributed public properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using CreamXEngine.SceneGraph;
using System.Xml;
using CreamXEngine.Components;
using CreamXEngine.Engine.Core.Animated;
using CreamXEngine.Engine.Attributes;
using System.Reflection;
using CreamXEngine.Engine.Core;
using System.Drawing;
using CreamXEngine.Core;
using Microsoft.Xna.Framework.Content;

namespace CreamXStudio.Classes
{
    /// <summary>
    /// All state is held in public fields with no locking, so any caller can read or replace it
    /// directly; most callers go through the static Instance.
    /// </summary>
    public class SessionData
    {
        //Session level content manager for loading data early on
        public ContentManager contentManager;

        //Project stuff
        public CreamXProjectSettings ProjectSettings;
        /// <summary>
        /// Null until OpenScene succeeds, and GetNewMaterialName, SaveProject and SaveData all
        /// dereference it without a check, so a scene must be open before they are called.
        /// </summary>
        public CreamXSceneSettings CurrentScene;

        /// <summary>
        /// Created once in the constructor and kept for the life of the session; nothing in this
        /// class calls it.
        /// </summary>
        public ContentBuilder ContentBuilder;

        /// <summary>
        /// Created empty in the constructor; nothing in this class adds to it or removes from it,
        /// so its contents depend entirely on other callers.
        /// </summary>
        public Dictionary<string, Image> ImageCache;

        /// <summary>
        /// Built when the type is first used; the public constructor still allows further
        /// independent instances.
        /// </summary>
        public static SessionData Instance = new SessionData();

        /// <summary>
        /// Both flags become true only after a load returns without throwing, and nothing here sets
        /// them back to false.
        /// </summary>
        public bool ProjectFileOpen;
        public bool SceneFileOpen;

        /// <summary>
        /// Only the cache and the builder are created here, so ProjectSettings, CurrentScene and
        /// contentManager stay null until they are assigned.
        /// </summary>
        public SessionData()
        {
            ImageCache = new Dictionary<string, Image>();
            ContentBuilder = new ContentBuilder();
        }

        /// <summary>
        /// If Load throws, the exception propagates and ProjectFileOpen keeps its previous value.
        /// </summary>
        public void OpenProject(string filename)
        {
            ProjectSettings = CreamXProjectSettings.Load(filename);
            ProjectFileOpen = true;
        }

        /// <summary>
        /// The current ProjectSettings is passed to the scene loader, so opening a project first
        /// gives the scene the matching project.
        /// </summary>
        public void OpenScene(string filename)
        {
            CurrentScene = CreamXSceneSettings.LoadSceneData(filename, ProjectSettings);
            SceneFileOpen = true;
        }

        /// <summary>
        /// RootDIR and p are joined by plain string concatenation, so one of them must supply the
        /// separator. GetFullPath then resolves relative segments. For example, "C:\Game\" plus
        /// "Content\..\rock.png" becomes "C:\Game\rock.png".
        /// </summary>
        internal string GetFullMaterialPath(string p)
        {
            return Path.GetFullPath(ProjectSettings.RootDIR + p);
        }

        /// <summary>
        /// Makes a material name that is not yet used in the current scene. It starts from the file
        /// name without its folder or extension and adds "1" until the lookup returns null.
        /// </summary>
        internal string GetNewMaterialName(string filename)
        {
            string newname = Path.GetFileNameWithoutExtension(filename);
            // Each pass adds one character, so "rock.png" gives "rock", then "rock1", then
            // "rock11" if the earlier names are already taken. The loop ends as soon as
            // GetMaterial returns null for the candidate.
            while (CurrentScene.SceneData.GetMaterial(newname) != null)
            {
                newname += "1";
            }
            return newname;

        }

        /// <summary>
        /// Both a project and a scene must be loaded, because this dereferences ProjectSettings and
        /// CurrentScene without checking ProjectFileOpen or SceneFileOpen.
        /// </summary>
        internal void SaveProject()
        {
            ProjectSettings.Save();
            // The scene is written to the same path it was loaded from, after the project settings
            // have been saved.
            SaveData(CurrentScene.Filename);
        }

        /// <summary>
        /// Builds the whole scene document in memory and writes it only at the very end. If an
        /// exception is thrown partway through, nothing is written to the file.
        /// </summary>
        private void SaveData(string filename)
        {
            XmlDocument document = new XmlDocument();

            CreamXSceneData data = CurrentScene.SceneData;
            // Every section below is appended directly under this single root, in a fixed order
            // that decides the element order in the saved file.
            XmlNode root = document.CreateElement("CreamXSceneData");
            document.AppendChild(root);

            //group
            XmlNode current_parent = root.AppendChild(document.CreateElement("ContentRoot"));

            // ContentRoot is stored in a "value" attribute rather than as element text.
            current_parent.Attributes.Append(document.CreateAttribute("value"));
            current_parent.Attributes["value"].InnerText = data.ContentRoot;



            // Only the camera's position and size are taken from the scene data. The Name child
            // written after them is always the fixed text "Camera1".
            XmlNode camera = root.AppendChild(document.CreateElement("Camera2D"));

            //child
            current_parent = camera.AppendChild(document.CreateElement("Position"));
            {
                current_parent.AppendChild(document.CreateElement("X")).InnerText = data.Camera.Position.X.ToString();
                current_parent.AppendChild(document.CreateElement("Y")).InnerText = data.Camera.Position.Y.ToString();
            }

            current_parent = camera.AppendChild(document.CreateElement("Size"));
            {
                current_parent.AppendChild(document.CreateElement("X")).InnerText = data.Camera.Size.X.ToString();
                current_parent.AppendChild(document.CreateElement("Y")).InnerText = data.Camera.Size.Y.ToString();
            }

            //child
            camera.AppendChild(document.CreateElement("Name")).InnerText = "Camera1";


            //child
            current_parent = root.AppendChild(document.CreateElement("MaterialObjects")); //make another group tag
            // Each material becomes a DefaultMaterial element with its name as an attribute and
            // its texture file as a child. Objects and tile maps later point back to it by that
            // name through Ref attributes.
            foreach (var material in data.Materials)
            {
                XmlNode mat = document.CreateElement("DefaultMaterial");
                // Attributes.Append returns the attribute it added, so setting InnerText here sets
                // the value of the name attribute.
                mat.Attributes.Append(document.CreateAttribute("name")).InnerText = material.Name;
                mat.AppendChild(document.CreateElement("TextureFile")).InnerText = material.MaterialFilename;
               current_parent.AppendChild(mat);
            }


            //child
            XmlNode current_root = root.AppendChild(document.CreateElement("TileMap"));

            {
                // Only the first tile set is saved. With no tile sets, the TileMap element is
                // still written but left empty.
                if (data.TileSets.Count > 0)
                {
                    CreamXTileSet tileset = data.TileSets[0];
                    // LimitCamera is always written as "false"; it is not read from the tile set.
                    current_root.AppendChild(document.CreateElement("LimitCamera")).InnerText = "false";
                    current_parent = current_root.AppendChild(document.CreateElement("Material"));
                    // Without a material the Material element is still written, but with no Ref
                    // attribute.
                    if (data.TileSets[0].Material != null)
                        current_parent.Attributes.Append(document.CreateAttribute("Ref")).InnerText = data.TileSets[0].Material.Name;

                    current_parent = current_root.AppendChild(document.CreateElement("Tiles"));
                    current_parent.AppendChild(document.CreateElement("X")).InnerText = tileset.TilesX.ToString();
                    current_parent.AppendChild(document.CreateElement("Y")).InnerText = tileset.TilesY.ToString();

                    current_parent = current_root.AppendChild(document.CreateElement("TileCutSize"));
                    current_parent.AppendChild(document.CreateElement("X")).InnerText = tileset.TileCutSizeX.ToString();
                    current_parent.AppendChild(document.CreateElement("Y")).InnerText = tileset.TileCutSizeY.ToString();

                    current_parent = current_root.AppendChild(document.CreateElement("TileDisplaySize"));
                    current_parent.AppendChild(document.CreateElement("X")).InnerText = tileset.TileDisplaySize.X.ToString();
                    current_parent.AppendChild(document.CreateElement("Y")).InnerText = tileset.TileDisplaySize.Y.ToString();

                    current_parent = current_root.AppendChild(document.CreateElement("TileData"));
                    // The tile data string is stored as the element's text, exactly as the tile
                    // set holds it.
                    current_parent.InnerText = tileset.TileData;
                }
            }


            {
                //values
                XmlNode anim_root = root.AppendChild(document.CreateElement("AnimationData"));

                // Each animation is saved under its name. Animated objects later refer to it
                // through AnimationInfo Ref, which uses the same Name value.
                foreach (var animdata in data.AnimationData)
                {
                    XmlNode anim = document.CreateElement("AnimationInfo");
                    anim.Attributes.Append(document.CreateAttribute("name")).InnerText = animdata.Name;
                    anim.AppendChild(document.CreateElement("Cols")).InnerText = animdata.TileCols.ToString();
                    anim.AppendChild(document.CreateElement("Rows")).InnerText = animdata.TileRows.ToString();
                    anim.AppendChild(document.CreateElement("SizeX")).InnerText = animdata.SizeX.ToString();
                    anim.AppendChild(document.CreateElement("SizeY")).InnerText = animdata.SizeY.ToString();
                    anim.AppendChild(document.CreateElement("FrameCount")).InnerText = animdata.FrameCount.ToString();
                    anim.AppendChild(document.CreateElement("AnimationSpeed")).InnerText = animdata.AnimationSpeed.ToString();
                    anim.AppendChild(document.CreateElement("CurrentFrame")).InnerText = animdata.CurrentFrame.ToString();
                    anim.AppendChild(document.CreateElement("StartFrame")).InnerText = animdata.StartFrame.ToString();
                    anim.AppendChild(document.CreateElement("EndFrame")).InnerText = animdata.EndFrame.ToString();
                    anim_root.AppendChild(anim);
                }

                {
                    //values
                    XmlNode obj_root = root.AppendChild(document.CreateElement("ObjectData"));

                    // All template objects are written before the placed objects, and both kinds
                    // go into the same ObjectData element. The Template element is what tells them
                    // apart.
                    foreach (CreamXObject templateobject in data.TemplateObjects)
                    {
                        XmlNode new_object = null;
                        // Animated objects get the element name AnimatedObject and all others get
                        // Object; apart from that, both carry the same child elements.
                        if (templateobject is CreamXEngine.Engine.Core.CreamXAnimatedObject)
                        {
                            new_object = document.CreateElement("AnimatedObject");
                        }
                        else
                            new_object = document.CreateElement("Object");

                        new_object.AppendChild(document.CreateElement("Name")).InnerText = templateobject.Name;
                        new_object.AppendChild(document.CreateElement("Scale")).InnerText = templateobject.Scale.ToString();

                        current_parent = new_object.AppendChild(document.CreateElement("Position"));
                        {
                            current_parent.AppendChild(document.CreateElement("X")).InnerText = templateobject.Position.X.ToString();
                            current_parent.AppendChild(document.CreateElement("Y")).InnerText = templateobject.Position.Y.ToString();
                        }

                        current_parent = new_object.AppendChild(document.CreateElement("Origin"));
                        {
                            current_parent.AppendChild(document.CreateElement("X")).InnerText = templateobject.Origin.X.ToString();
                            current_parent.AppendChild(document.CreateElement("Y")).InnerText = templateobject.Origin.Y.ToString();
                        }

                        new_object.AppendChild(document.CreateElement("FlipX")).InnerText = templateobject.FlipX.ToString();
                        new_object.AppendChild(document.CreateElement("FlipY")).InnerText = templateobject.FlipY.ToString();
                        // bool.ToString gives "True" or "False", and the same form is used for
                        // FlipX, FlipY and Visible.
                        new_object.AppendChild(document.CreateElement("Template")).InnerText = templateobject.Template.ToString();
                        new_object.AppendChild(document.CreateElement("Layer")).InnerText = templateobject.Layer.ToString();
                        new_object.AppendChild(document.CreateElement("Rotation")).InnerText = templateobject.Rotation.ToString();
                        new_object.AppendChild(document.CreateElement("Visible")).InnerText = templateobject.Visible.ToString();
                        new_object.AppendChild(document.CreateElement("Color")).InnerText = templateobject.Color.ToString();
                        // The flags value is written with ToString. Placed objects below get no
                        // ObjectTypeAsVal element and no MountedObjects element.
                        new_object.AppendChild(document.CreateElement("ObjectTypeAsVal")).InnerText = (templateobject.ObjectTypeFlags.ToString());

                        if (templateobject is CreamXEngine.Engine.Core.CreamXAnimatedObject)
                        {
                            // An animated object is saved with only the name of its animation, as
                            // a Ref to the matching AnimationInfo entry written earlier.
                            new_object.AppendChild(document.CreateElement("AnimationInfo")).Attributes.Append(document.CreateAttribute("Ref")).InnerText = ((CreamXEngine.Engine.Core.CreamXAnimatedObject)templateobject).Animation.Name;
                        }

                        // The element is always present; the Ref attribute is added only when a
                        // material is set.
                        current_parent = new_object.AppendChild(document.CreateElement("Material")); //make another group tag
                        if (templateobject.Material != null)
                            current_parent.Attributes.Append(document.CreateAttribute("Ref")).InnerText = templateobject.Material.Name;

                        //mounted objects
                        XmlNode mountpointroot = new_object.AppendChild(document.CreateElement("MountedObjects")); //make another group tag
                        // Each mounted object is saved with its object reference as an attribute,
                        // the name of its mount point, and two flags written as True or False.
                        foreach (var mo in templateobject.MountedObjects)
                        {
                            XmlNode currentchild = mountpointroot.AppendChild(document.CreateElement("MountedObject"));
                            currentchild.AppendChild(document.CreateElement("Object")).Attributes.Append(document.CreateAttribute("objectRef")).InnerText = mo.ObjectRef;
                            currentchild.AppendChild(document.CreateElement("SnapToMount")).InnerText = mo.SnapToMount.ToString();
                            currentchild.AppendChild(document.CreateElement("MountPoint")).InnerText = mo.MountPoint.Name;
                            currentchild.AppendChild(document.CreateElement("InheritVisibility")).InnerText = mo.InheritVisibility.ToString();
                        }

                        XmlNode component_root = new_object.AppendChild(document.CreateElement("Components")); //make another group tag 
                        // Each component becomes a child of Components, and only properties marked
                        // as component properties are saved for it.
                        foreach (CreamXComponent component in templateobject.Components) //foreach component in object
                        {
                            Type t = component.GetType();

                            // Components whose type has no custom attributes at all are skipped
                            // entirely and leave no element.
                            if (t.GetCustomAttributes(true).Length > 0) //likely a written component
                            {
                                // The element name is the component type's full name including its
                                // namespace, such as "Some.Namespace.TypeName".
                                current_parent = component_root.AppendChild(document.CreateElement(t.FullName));
                                // Appending a node that is already in the document moves it rather
                                // than copying it. So however many times this runs, the object
                                // appears once, and its final position is set by the append after
                                // the loop.
                                obj_root.AppendChild(new_object);

                                //for each component property
                                foreach (PropertyInfo prop in t.GetProperties())
                                {
                                    object[] atts = prop.GetCustomAttributes(true); //get custom attributes from property
                                    // Only the first custom attribute returned is tested, so a
                                    // property is saved only when that first one is a
                                    // CreamXComponentPropertyAttribute.
                                    if (atts.Length > 0 && atts[0] is CreamXComponentPropertyAttribute) //if its a well designed property
                                    {
                                       
                                        XmlNode currentchild = current_parent.AppendChild(document.CreateElement(prop.Name));

                                        // For enums the type's full name is stored next to the
                                        // value, so the member name written by ToString can be
                                        // matched to its enum type.
                                        if (prop.PropertyType.BaseType == typeof(System.Enum))
                                        {
                                            currentchild.Attributes.Append(document.CreateAttribute("type")).InnerText = prop.PropertyType.FullName;
                                            currentchild.Attributes.Append(document.CreateAttribute("value")).InnerText = (prop.GetValue(component, null).ToString());

                                        }
                                        else if(prop.PropertyType == typeof(List<CreamX.Components.MountPoint>))
                                        {
                                            // Each mount point in the list becomes a MountPoint
                                            // child. Its public properties are written as child
                                            // elements instead of as a single value attribute.
                                            foreach(CreamX.Components.MountPoint mp in (List<CreamX.Components.MountPoint>)prop.GetValue(component, null))
                                            {
                                                XmlNode mount_point_entry = currentchild.AppendChild(document.CreateElement("MountPoint"));
                                                foreach(PropertyInfo inProp in mp.GetType().GetProperties())
                                                {
                                                    // Vector2 properties are split into X and Y child
                                                    // elements, in the same layout used for Position and
                                                    // Origin.
                                                    if(inProp.PropertyType == typeof(Microsoft.Xna.Framework.Vector2))
                                                    {
                                                        XmlNode internalNode = mount_point_entry.AppendChild(document.CreateElement(inProp.Name));
                                                        Microsoft.Xna.Framework.Vector2 offset =
                                                            (Microsoft.Xna.Framework.Vector2)inProp.GetValue(mp, null);

                                                        internalNode.AppendChild(document.CreateElement("X")).InnerText = offset.X.ToString();
                                                        internalNode.AppendChild(document.CreateElement("Y")).InnerText = offset.Y.ToString();
                                                    }
                                                    else if(inProp.PropertyType != typeof(CreamXEngine.Core.CreamXObject))
                                                    {
                                                        // Properties of type CreamXObject are left out.
                                                        // Every other property is written as element text
                                                        // using ToString.
                                                        mount_point_entry.AppendChild(document.CreateElement(inProp.Name)).InnerText =
                                                            inProp.GetValue(mp, null).ToString();
                                                    }
                                                    
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Any other property type is saved as a "value"
                                            // attribute using its ToString text.
                                            currentchild.Attributes.Append(document.CreateAttribute("value")).InnerText = (prop.GetValue(component, null).ToString());
                                        }

                                    }
                                }
                            }
                        }

                        obj_root.AppendChild(new_object);
                    }

                    // Placed objects use the same layout as templates, except that Template is
                    // always written as False.
                    foreach (CreamXObject placedobject in data.Objects)
                    {

                        XmlNode new_object = null;
                        if (placedobject is CreamXEngine.Engine.Core.CreamXAnimatedObject)
                        {
                            new_object = document.CreateElement("AnimatedObject");
                        }
                        else
                            new_object = document.CreateElement("Object");

                        new_object.AppendChild(document.CreateElement("Name")).InnerText = placedobject.Name;
                        new_object.AppendChild(document.CreateElement("Scale")).InnerText = placedobject.Scale.ToString();

                        current_parent = new_object.AppendChild(document.CreateElement("Position"));
                        {
                            current_parent.AppendChild(document.CreateElement("X")).InnerText = placedobject.Position.X.ToString();
                            current_parent.AppendChild(document.CreateElement("Y")).InnerText = placedobject.Position.Y.ToString();
                        }
                        current_parent = new_object.AppendChild(document.CreateElement("Origin"));
                        {
                            current_parent.AppendChild(document.CreateElement("X")).InnerText = placedobject.Origin.X.ToString();
                            current_parent.AppendChild(document.CreateElement("Y")).InnerText = placedobject.Origin.Y.ToString();
                        }

                        new_object.AppendChild(document.CreateElement("FlipX")).InnerText = placedobject.FlipX.ToString();
                        new_object.AppendChild(document.CreateElement("FlipY")).InnerText = placedobject.FlipY.ToString();
                        // false.ToString() writes "False", which marks the entry as a placed
                        // object rather than a template.
                        new_object.AppendChild(document.CreateElement("Template")).InnerText = false.ToString();
                        new_object.AppendChild(document.CreateElement("Layer")).InnerText = placedobject.Layer.ToString();
                        new_object.AppendChild(document.CreateElement("Rotation")).InnerText = placedobject.Rotation.ToString();
                        new_object.AppendChild(document.CreateElement("Visible")).InnerText = placedobject.Visible.ToString();
                        new_object.AppendChild(document.CreateElement("Color")).InnerText = placedobject.Color.ToString();


                        if (placedobject is CreamXEngine.Engine.Core.CreamXAnimatedObject)
                        {
                            new_object.AppendChild(document.CreateElement("AnimationInfo")).Attributes.Append(document.CreateAttribute("Ref")).InnerText = ((CreamXEngine.Engine.Core.CreamXAnimatedObject)placedobject).Animation.Name;
                        }

                        current_parent = new_object.AppendChild(document.CreateElement("Material")); //make another group tag
                        if (placedobject.Material != null)
                            current_parent.Attributes.Append(document.CreateAttribute("Ref")).InnerText = placedobject.Material.Name;

                        // Components are written with the same attribute filter and the same
                        // property handling as for templates above.
                        XmlNode component_root = new_object.AppendChild(document.CreateElement("Components")); //make another group tag 
                        foreach (CreamXComponent component in placedobject.Components) //foreach component in object
                        {
                            Type t = component.GetType();

                            if (t.GetCustomAttributes(true).Length > 0) //likely a written component
                            {
                                current_parent = component_root.AppendChild(document.CreateElement(t.FullName));
                                obj_root.AppendChild(new_object);

                                //for each component property
                                foreach (PropertyInfo prop in t.GetProperties())
                                {
                                    object[] atts = prop.GetCustomAttributes(true);
                                    if (atts.Length > 0 && atts[0] is CreamXComponentPropertyAttribute) //if its a well designed property
                                    {
                                        XmlNode currentchild = current_parent.AppendChild(document.CreateElement(prop.Name));

                                        if (prop.PropertyType.BaseType == typeof(System.Enum))
                                        {
                                            currentchild.Attributes.Append(document.CreateAttribute("type")).InnerText = prop.PropertyType.FullName;
                                            currentchild.Attributes.Append(document.CreateAttribute("value")).InnerText = (prop.GetValue(component, null).ToString());

                                        }
                                        else if(prop.PropertyType == typeof(List<CreamX.Components.MountPoint>))
                                        {
                                            foreach(CreamX.Components.MountPoint mp in (List<CreamX.Components.MountPoint>)prop.GetValue(component, null))
                                            {
                                                XmlNode mount_point_entry = currentchild.AppendChild(document.CreateElement("MountPoint"));
                                                foreach(PropertyInfo inProp in mp.GetType().GetProperties())
                                                {
                                                    if(inProp.PropertyType == typeof(Microsoft.Xna.Framework.Vector2))
                                                    {
                                                        XmlNode internalNode = mount_point_entry.AppendChild(document.CreateElement(inProp.Name));
                                                        Microsoft.Xna.Framework.Vector2 offset =
                                                            (Microsoft.Xna.Framework.Vector2)inProp.GetValue(mp, null);

                                                        internalNode.AppendChild(document.CreateElement("X")).InnerText = offset.X.ToString();
                                                        internalNode.AppendChild(document.CreateElement("Y")).InnerText = offset.Y.ToString();
                                                    }
                                                    else if(inProp.PropertyType != typeof(CreamXEngine.Core.CreamXObject))
                                                    {
                                                        mount_point_entry.AppendChild(document.CreateElement(inProp.Name)).InnerText =
                                                            inProp.GetValue(mp, null).ToString();
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            currentchild.Attributes.Append(document.CreateAttribute("value")).InnerText = (prop.GetValue(component, null).ToString());
                                        }

                                    }
                                }
                            }
                        }

                        obj_root.AppendChild(new_object);
                    }

                    // Save creates the file or overwrites an existing one, so the previous scene
                    // file is fully replaced by this document.
                    document.Save(filename);

                }

            }
        }
    }
}
