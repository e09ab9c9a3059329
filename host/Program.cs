// The game's start: does the engine's part. It builds the boot scene, then runs the stand-in's game
// loop on the commands typed one a line (README lists them); # starts a comment.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

Scenes.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    // Text after # is dropped, then the rest is split on spaces. A blank or comment-only line
    // yields no words and is skipped.
    string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        if (words.Length > 0)
            Command(words[0], words.Skip(1).ToArray());
    }
    catch (Exception e)
    {
        // Commands that reach methods by reflection get their exceptions wrapped in
        // TargetInvocationException, so the inner message is shown. Any error prints one line, and
        // the loop goes on reading.
        Console.WriteLine("error: " + line.Trim() + ": " + (e is TargetInvocationException ? e.InnerException : e).Message);
    }
}

static void Command(string command, string[] args)
{
    switch (command)
    {
        case "wait":
            // The seconds become whole frames at 60 a second, rounded. For example, "wait 0.5"
            // runs 30 frames.
            Engine.Run(float.Parse(args[0], CultureInfo.InvariantCulture));
            break;
        case "tilt":
            Input.acceleration = new Vector3(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture), 0);
            break;
        case "press":
            // Input.pressed is cleared at the end of every frame, so a press is seen only during
            // the next frame that runs.
            Input.pressed.Add(args[0]);
            break;
        case "click":
            // What a UI button does: calls a public method of a component on an active object.
            Component target = UnityEngine.Object.FindObjectsOfType<Component>().FirstOrDefault(c => c.GetType().Name == args[0])
                ?? throw new ArgumentException("no active " + args[0]);
            // The words after the method name are joined into one object name, and that active
            // object is passed as the only argument. With no such words, the method is called with
            // no arguments.
            target.GetType().GetMethod(args[1]).Invoke(target, args.Length > 2 ? new object[] { Active(string.Join(" ", args.Skip(2))) } : null);
            break;
        case "type":
            // The text goes to the UILabel on the object's first child, which is how the lobby's
            // input objects are built.
            Active(args[0]).transform.GetChild(0).GetComponent<UILabel>().text = string.Join(" ", args.Skip(1));
            break;
        case "scene":
            // The load applies only at the end of the next frame, so a wait must follow before the
            // new scene exists.
            SceneManager.LoadScene(string.Join(" ", args));
            break;
        case "show":
            if (args.Length > 0)
                ShowObject(Active(string.Join(" ", args)));
            else
                ShowScene();
            break;
        default:
            throw new ArgumentException("unknown command");
    }
}

static GameObject Active(string name)
{
    return GameObject.Find(name) ?? throw new ArgumentException("no active object " + name);
}

static void ShowScene()
{
    Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
    foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
        Console.WriteLine("  " + label.name + ": " + label.text);
    foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
        Console.WriteLine("  " + text.name + ": " + text.text);
}

static void ShowObject(GameObject gameObject)
{
    foreach (Component component in gameObject.GetComponents<Component>())
    {
        Type type = component.GetType();
        foreach (MemberInfo member in type.GetFields().Concat<MemberInfo>(type.GetProperties()))
            Console.WriteLine("  " + type.Name + "." + member.Name + " = " + Text(member, component));
    }
}

static string Text(MemberInfo member, Component component)
{
    try
    {
        object value = member is FieldInfo field ? field.GetValue(component) : ((PropertyInfo)member).GetValue(component);
        // Arrays print their items. A null value gives a null string, which the concatenation
        // prints as nothing.
        return value is Array array ? "[" + string.Join(", ", array.Cast<object>()) + "]" : value?.ToString();
    }
    catch (TargetInvocationException e)
    {
        // A property getter that throws shows its message in brackets, and the listing carries on.
        return "(" + e.InnerException.Message + ")";
    }
}
