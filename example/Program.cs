// Does the game engine host's part for the component pack, and no more: loads a scene, registers
// its objects, then updates their components frame by frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using CreamXComponentPack;
using CreamXEngine.Components;
using CreamXEngine.Core;
using CreamXEngine.GameEngine;
using CreamXEngine.SceneGraph;

namespace CreamXExample
{
    static class Program
    {
        /// <summary>
        /// Usage: Example.exe <scene file> <frames>
        /// </summary>
        static void Main(string[] args)
        {
            CreamXSceneData scene = CreamXGameEngine.LoadSceneStatic(args[0], new List<Assembly> { typeof(HealthComponent).Assembly });
            HealthComponent.OnKilled = (obj, killedBy) => Console.WriteLine(obj.Name + " killed by " + (killedBy == null ? "nobody" : killedBy.Name));
            List<CreamXObject> loaded = new List<CreamXObject>(scene.Objects);
            scene.Objects.Clear();
            foreach (CreamXObject obj in loaded)
                scene.RegisterObject(obj);

            int frames = int.Parse(args[1]);
            for (int frame = 0; frame < frames; frame++)
            {
                // Emitters register clones during the frame, so the frame runs over a copy.
                foreach (CreamXObject obj in scene.Objects.ToArray())
                {
                    foreach (CreamXComponent component in obj.Components)
                    {
                        if (component.Enabled)
                            component.Update(1f / 60);
                    }
                }
                scene.Objects.RemoveAll(obj => obj.MarkForDelete);
            }

            foreach (CreamXObject obj in scene.Objects)
                Console.WriteLine(obj.Name + " at " + obj.Position.X + ", " + obj.Position.Y);
        }
    }
}
