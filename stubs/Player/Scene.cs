// Stand-in for the Unity player's scene: the cube, and the script whose messages it calls by name, as Unity does.
using System;
using System.Reflection;
using UnityEngine;

public class Scene
{
    public readonly GameObject cube = new GameObject();
    readonly MonoBehaviour script;

    public Scene(string scriptName)
    {
        cube.transform.position = new Vector3(0f, 1.6f, 0f);
        Type type = typeof(MyTcpListener).Assembly.GetType(scriptName, true);
        script = (MonoBehaviour)Activator.CreateInstance(type);
        type.GetField("cube").SetValue(script, cube);
        Send("Start");
    }

    // One frame: the GUI input of this frame (a button's label clicked, or text typed into the field), Update, then OnGUI.
    public void Frame(string clicked = null, string typed = null)
    {
        GUI.clicked = clicked;
        GUI.typed = typed;
        Send("Update");
        Send("OnGUI");
        GUI.clicked = GUI.typed = null;
    }

    public void Quit() => Send("OnApplicationQuit");

    /// <summary>
    /// A script that lacks this message makes the call throw here; Unity skips messages a script
    /// lacks.
    /// </summary>
    void Send(string message) =>
        script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(script, null);
}
