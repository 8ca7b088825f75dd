// Drives the UI from standard input, as a user's taps, drags and typing would: it names objects by
// their path in the scene, and calls only what a tap, swipe, press or edit calls (a button's click, a
// toggle's isOn, an input field's text, the drag and pointer handlers), or a method that a button in
// the scene file is wired to.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using AdvancedInputFieldPlugin;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.Navigation;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiDriver
{
    /// <summary>
    /// Lines are filled by the reader thread and drained by Poll on the frame loop's thread, so the
    /// queue must be safe across threads.
    /// </summary>
    private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

    /// <summary>
    /// With false, no thread is started and no screen change is printed; commands can still be
    /// given straight to Run.
    /// </summary>
    public UiDriver(bool readConsole = true)
    {
        if (!readConsole) return;
        // Prints the name of every screen the Navigator announces, as soon as it changes.
        MessageBroker.Default.Receive<CurrentScreenMessage>().Subscribe(m => Console.WriteLine("[screen] " + m.Payload.Name));
        // A background thread does not keep the process alive after the frame loop ends. ReadLine
        // returns null at the end of input, which ends this loop.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
        }) { IsBackground = true }.Start();
    }

    /// <summary>Takes one action a frame, as a person would.</summary>
    public void Poll()
    {
        // Only one line is taken per call, so a burst of pasted commands is spread over that many
        // frames.
        if (!lines.TryDequeue(out var line)) return;
        // Errors are printed, not thrown, so one bad command leaves the loop running. Reflection
        // wraps a called method's exception, so the inner message is preferred.
        try { Run(line.Trim()); }
        catch (Exception e) { Console.WriteLine("[driver] " + (e.InnerException ?? e).Message); }
    }

    /// <summary>
    /// The last path part must equal the object's own name. Earlier parts must be names of
    /// ancestors in that order, though not necessarily direct parents. FindObjectsOfType skips
    /// inactive objects. With several matches the first in the returned array is used.
    /// </summary>
    public static GameObject Find(string path)
    {
        var parts = path.Split('/');
        var found = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .Where(g => g.name == parts.Last() && Matches(g.transform, parts)).ToArray();
        if (found.Length == 0) throw new ArgumentException("no active object at " + path);
        return found[0];
    }

    /// <summary>
    /// Walks up from t, matching parts from last to first. Example: parts ["Canvas","avatar0"] with
    /// t named avatar0: i=1 matches, then t moves up and skips ancestors until one is named Canvas,
    /// giving true. Running out of parents gives false.
    /// </summary>
    private static bool Matches(Transform t, string[] parts)
    {
        for (var i = parts.Length - 1; i >= 0; i--, t = t.parent)
        {
            while (t != null && t.name != parts[i]) { if (i == parts.Length - 1) return false; t = t.parent; }
            if (t == null) return false;
        }
        return true;
    }

    /// <summary>Runs one command, as typed on standard input.</summary>
    public void Run(string line)
    {
        // Splits into at most three words, so the third keeps its spaces: "type Box hello world"
        // types "hello world".
        var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "help":
                Console.WriteLine("screen | show <path> | click <path> | type <path> <text> | toggle <path> | swipe <path> left|right | press <path> <seconds> | call <path> <Component.Method> [argument] | quit");
                break;
            case "screen":
                Console.WriteLine("[screen] " + Navigator.Instance.CurrentScreen?.GetType().Name);
                break;
            case "show":
                // Starts the tree dump at the found object with no indent.
                Show(Find(words[1]).transform, "");
                break;
            case "click":
                Find(words[1]).GetComponent<Button>().OnPointerClick(null);
                break;
            case "type":
                // With no text word, the field is given an empty string.
                Find(words[1]).GetComponent<AdvancedInputField>().Type(words.Length > 2 ? words[2] : string.Empty);
                break;
            case "toggle":
                var toggle = Find(words[1]).GetComponent<Toggle>();
                toggle.isOn = !toggle.isOn;
                break;
            case "swipe":
                // Any word other than "left" swipes right; a missing direction word makes the
                // index throw, and Poll prints the error.
                Swipe(Find(words[1]), words[2] == "left");
                break;
            case "press":
                // Invariant culture, so "1.5" means one and a half seconds whatever the machine's
                // locale.
                Press(Find(words[1]), float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "call":
                // The third word holds "Component.Method" and an optional argument. Example: "call
                // Bar Downbar.OnTab_Click 2" gives type Downbar, method OnTab_Click and argument
                // "2", which ChangeType turns into the int 2.
                var call = words[2].Split(new[] { ' ' }, 2);
                var target = call[0].Split('.');
                // Matches the component by its short type name; the first match on the object is
                // used.
                var component = Find(words[1]).GetComponents<Component>().First(c => c.GetType().Name == target[0]);
                // Without binding flags GetMethod sees only public methods, and an overloaded name
                // makes it throw.
                var method = component.GetType().GetMethod(target[1]);
                var parameters = method.GetParameters();
                method.Invoke(component, parameters.Length == 0 ? null
                    : new[] { Convert.ChangeType(call[1], parameters[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) });
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("[driver] unknown command; try help");
                break;
        }
    }

    /// <summary>A horizontal drag of 200 points across the object.</summary>
    public static void Swipe(GameObject target, bool left)
    {
        // Example for left: position (-200, 0) and delta (-20, 0), one tenth of the distance.
        var distance = left ? -200 : 200;
        var drag = new PointerEventData(EventSystem.current) { delta = new Vector2(distance / 10f, 0), position = new Vector2(distance, 0) };
        // Only handlers on the target object itself get the begin, one drag and end events, in
        // that order and with the same event data.
        foreach (var h in target.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(drag);
        foreach (var h in target.GetComponents<IDragHandler>()) h.OnDrag(drag);
        foreach (var h in target.GetComponents<IEndDragHandler>()) h.OnEndDrag(drag);
    }

    /// <summary>A press on the object, released after the given seconds of game time.</summary>
    public static void Press(GameObject target, float seconds)
    {
        // One event object goes to both the down and the up handlers, so they see the same press.
        var press = new PointerEventData(EventSystem.current);
        foreach (var h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(press);
        // Press returns at once; the release runs later, so other commands can run while the press
        // is held.
        EngineLoop.Schedule(seconds, () =>
        {
            foreach (var h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(press);
        });
    }

    private static void Show(Transform t, string indent)
    {
        // An inactive object is left out of the dump together with everything below it.
        if (!t.gameObject.activeInHierarchy) return;
        // Uses the first Text's text, or else the input field's text. When neither exists the
        // value is null, and no quoted text is printed.
        var text = t.GetComponents<Text>().FirstOrDefault()?.text ?? t.GetComponents<AdvancedInputField>().FirstOrDefault()?.GetText();
        // Skip(1) drops the first component, which in Unity is the object's Transform.
        var kinds = string.Join(",", t.gameObject.GetComponents<Component>().Skip(1).Select(c => c.GetType().Name));
        Console.WriteLine(indent + t.name + " [" + kinds + "]" + (text != null ? " \"" + text + "\"" : ""));
        // Each level down adds two spaces of indent.
        foreach (Transform child in t) Show(child, indent + "  ");
    }
}
