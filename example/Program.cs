/*
 * Drives the game from console input. Start resets the engine, registers the Menu and Main scene
 * builders, loads Menu and runs frames until it exists; Main then feeds each line to Run until
 * input ends or quit is typed. Run turns a line into one of several actions: a reflective method
 * call, text entry, a button press, an axis value, simulated time, an accepted connection or its
 * commands, a hosted room, or a printed screen. Call and Parse convert text words to each target
 * method's parameter types. Screen walks the hierarchy from each root, and _remotes keeps
 * connections by name between lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;

/// The start: loads the scenes on the engine stand-in, runs frames and hands typed commands to them.
public static class Arena
{
    /// <summary>
    /// Connections are stored under the name given to connect, and cmd looks them up here; an
    /// unknown name throws, and Run reports that as an error.
    /// </summary>
    static Dictionary<string, NetworkConnection> _remotes = new Dictionary<string, NetworkConnection>();

    public static void Main()
    {
        Start();
        string line;
        // A null line means input has ended, and it stops the loop just as quit does, so
        // OnApplicationQuit is broadcast in both cases.
        while ((line = Console.ReadLine()) != null && Run(line)) { }
        Engine.Broadcast("OnApplicationQuit");
    }

    public static void Start()
    {
        Engine.Reset();
        _remotes.Clear();
        Engine.scenes["Menu"] = Scenes.BuildMenu;
        Engine.scenes["Main"] = Scenes.BuildMain;
        Engine.LoadScene("Menu");
        // LoadScene only records the scene, and the switch happens at the end of a frame, so at
        // least one frame must run before Menu exists. At the 0.05 s step, 0.2 s is four frames.
        Engine.Run(0.2f);
    }

    /// Runs one typed command; false once it says to quit.
    public static bool Run(string line)
    {
        // The line is split into at most three parts, so the last part keeps its spaces: 'type
        // UsernameInput Ann Lee' gives arg UsernameInput and rest 'Ann Lee'.
        string[] words = line.TrimStart().Split(' ', 3);
        string arg = words.Length > 1 ? words[1] : "", rest = words.Length > 2 ? words[2] : "";
        try
        {
            switch (words.Length > 0 ? words[0] : "")
            {
                case "click":
                    string[] member = arg.Split('.');
                    Type type = FindType(member[0]);
                    // Objects are searched in creation order, so with several matches the earliest
                    // active one with an enabled component wins. If none match, target is null and
                    // Call throws, which the catch below reports.
                    Component target = Engine.Objects.Where(o => o.activeInHierarchy)
                        .Select(o => o.GetComponent(type)).FirstOrDefault(c => c != null && (!(c is Behaviour b) || b.enabled));
                    // The whole rest goes in as a single unsplit argument, so a method with one
                    // parameter receives all of it.
                    Call(target, member[1], rest == "" ? new string[0] : new[] { rest });
                    break;
                case "type":
                    GameObject field = GameObject.Find(arg);
                    // An InputField takes the text directly; otherwise the object must hold a
                    // Text. A name with no active object gives null and an error.
                    if (field.GetComponent<InputField>() != null) field.GetComponent<InputField>().text = rest;
                    else field.GetComponent<Text>().text = rest;
                    break;
                case "press":
                    Input.Press(arg);
                    // A frame runs at once because pressed buttons are cleared at the end of every
                    // frame, so Update sees the press in this one frame only.
                    Engine.Frame();
                    break;
                case "axis":
                    // Unlike press, an axis value stays until it is set again, so 'axis Vertical
                    // 1' keeps acting through later waits.
                    Input.SetAxis(arg, float.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "wait":
                    // Time is spent in whole frames: 'wait 1' at the 0.05 s step runs twenty
                    // frames.
                    Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                    break;
                case "connect":
                    // A connection that comes back without a player object counts as refused and
                    // is not remembered.
                    NetworkConnection conn = NetworkManager.singleton.AcceptConnection(false);
                    if (conn.playerObject == null)
                    {
                        Console.WriteLine(arg + " was refused");
                        break;
                    }
                    _remotes[arg] = conn;
                    NetworkIdentity identity = conn.playerObject.GetComponent<NetworkIdentity>();
                    // The name goes first and the colour second, through the player's own command
                    // methods; rest is parsed by the parameter type, so a Color is written as
                    // '1,0,0'.
                    Call(identity, "CmdTransmitIdentity", new[] { arg });
                    Call(identity, "CmdTransmitColor", new[] { rest });
                    break;
                case "cmd":
                    // For example, 'cmd Ann Ship.CmdPlayerShot 2 25' gives the words
                    // 'Ship.CmdPlayerShot' and '2 25', which become the two arguments '2' and
                    // '25'.
                    string[] call = rest.Split(' ', 2), sent = call[0].Split('.');
                    Call(_remotes[arg].playerObject.GetComponent(FindType(sent[0])), sent[1], call.Length > 1 ? call[1].Split(' ') : new string[0]);
                    break;
                case "room":
                    // rest must be a non-negative whole number, as in 'room Arena 4'.
                    NetworkMatch.Host(arg, uint.Parse(rest));
                    break;
                case "show":
                    // The screen text is printed before the gizmo broadcast, so any gizmo output
                    // follows it.
                    Console.Write(Screen());
                    Engine.Broadcast("OnDrawGizmos");
                    break;
                case "quit":
                    return false;
                // An empty line or an unknown verb prints this list.
                default:
                    Console.WriteLine("Commands: click Type.Method [arg], type Object text, press Button, axis Name value, wait seconds, connect Name r,g,b, cmd Name Type.Method args, room Name size, show, quit");
                    break;
            }
        }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Reflection wraps exceptions thrown inside the invoked method, so the message printed
            // here is the innermost one.
            Console.WriteLine("Error: " + e.Message);
        }
        return true;
    }

    static Type FindType(string name)
    {
        // The game's assembly is searched before the engine's, and the first type with that simple
        // name is taken, whatever its namespace; if no type matches, First throws.
        return typeof(GameManager).Assembly.GetTypes().Concat(typeof(Engine).Assembly.GetTypes()).First(t => t.Name == name);
    }

    static void Call(Component target, string method, string[] args)
    {
        // The lookup is by name only, over instance methods of any visibility. An overloaded name
        // makes GetMethod throw an ambiguity error, and an unknown name gives null.
        MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        ParameterInfo[] ps = m.GetParameters();
        // Words are matched to parameters by position. Fewer words than parameters throws, and
        // extra words are ignored.
        object result = m.Invoke(target, ps.Select((p, i) => Parse(args[i], p.ParameterType)).ToArray());
        if (m.ReturnType != typeof(void)) Console.WriteLine(result);
    }

    static object Parse(string text, Type type)
    {
        if (type == typeof(string)) return text;
        // Every non-string argument is split on commas and parsed as floats first, so it must be
        // numeric. '25' gives [25] and then falls through to ChangeType.
        float[] f = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        // '1,0,0' gives opaque red; a fourth number sets alpha.
        if (type == typeof(Color)) return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
        if (type == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
        // Rotations are written as Euler angles in degrees: '0,90,0' is a quarter turn about the
        // up axis.
        if (type == typeof(Quaternion)) return Quaternion.Euler(f[0], f[1], f[2]);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// What the screen shows: the active texts, images' colours and sliders in hierarchy order,
    /// then the GUI labels.
    public static string Screen()
    {
        var screen = new StringBuilder("Scene: " + Application.loadedLevelName + "\n");
        // Only root objects start a walk. ToList takes a snapshot of the roots before Describe
        // runs.
        foreach (GameObject root in Engine.Objects.Where(o => o.transform.parent == null).ToList()) Describe(root.transform, "", screen);
        foreach (string label in GUI.labels) screen.AppendLine("GUI: " + label);
        return screen.ToString();
    }

    static void Describe(Transform t, string indent, StringBuilder screen)
    {
        // Returning here also skips every child, so an inactive object hides its whole subtree.
        if (!t.gameObject.activeInHierarchy) return;
        var parts = new List<string>();
        Text text = t.GetComponent<Text>();
        InputField input = t.GetComponent<InputField>();
        // An Image is used when present; a RawImage is used only when there is no Image.
        Graphic image = (Graphic)t.GetComponent<Image>() ?? t.GetComponent<RawImage>();
        Slider slider = t.GetComponent<Slider>();
        if (text != null && text.text != "") parts.Add(text.text);
        if (input != null) parts.Add("[" + input.text + "]");
        // The colour is printed as RGBA hex; opaque red prints #FF0000FF.
        if (image != null && image.enabled) parts.Add("#" + ColorUtility.ToHtmlStringRGBA(image.color));
        if (slider != null) parts.Add("slider " + slider.value.ToString(CultureInfo.InvariantCulture));
        // An object with nothing to show prints no line, but its children are still visited, one
        // indent deeper.
        if (parts.Count > 0) screen.AppendLine(indent + t.name + ": " + string.Join(" ", parts));
        foreach (Transform child in t) Describe(child, indent + "  ", screen);
    }
}
