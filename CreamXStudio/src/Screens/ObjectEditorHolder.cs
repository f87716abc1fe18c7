/*
 * Declares ObjectEditorHolder, an empty internal class with no members.
 */
using System.Windows.Forms;
using CreamXStudio.Classes;
using CreamXEngine.SceneGraph;
using System.Drawing.Design;

namespace CreamXStudio.Screens
{
    class ObjectEditorHolder 
    {
    }
}
