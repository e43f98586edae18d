// Runs the scene's frames and carries out the start's commands (press, set, click, drag, key, turn,
// wait, show, quit) as a player would. Used by play/ in real time and by the tests in simulated time.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    public class Driver
    {
        /// <summary>
        /// Every frame advances the engine by this fixed step, about 33.3 ms, whether it runs in
        /// real time or as fast as possible.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        public readonly GameObject Root;
        /// <summary>
        /// When false, frames run back to back with no sleeping, so a wait of 10 seconds ends as
        /// soon as its 300 or so frames have been stepped.
        /// </summary>
        public bool RealTime;
        public TextWriter Out = Console.Out;
        /// <summary>
        /// Set only by the quit command; the read loop in Program stops once it is true.
        /// </summary>
        public bool Quitted;

        readonly Stopwatch m_Clock = Stopwatch.StartNew();
        /// <summary>
        /// Clock time, in seconds on m_Clock, before which the next real-time frame does not step;
        /// it starts at 0, so the first frame runs at once.
        /// </summary>
        double m_NextFrame;

        public Driver(GameObject root)
        {
            Root = root;
        }

        public void Frame()
        {
            if (RealTime)
            {
                // Sleeps off whatever is left until the scheduled time; a late frame gives a zero
                // or negative wait and runs straight away.
                double wait = m_NextFrame - m_Clock.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                // Schedules the next frame one step later, but never from further back than one
                // step before now, so a stall is not made up with a burst of unslept frames. E.g.
                // scheduled at 4.0 s with the clock at 5.0 s: max(4.0, 4.967) + 0.033 = 5.0, so
                // one frame runs at once and the normal pace then resumes.
                m_NextFrame = Math.Max(m_NextFrame, m_Clock.Elapsed.TotalSeconds - FrameTime) + FrameTime;
            }
            // The step is always FrameTime, not the time that really passed.
            Engine.Step(FrameTime);
        }

        /// <summary>Runs frames for this many seconds of unscaled time.</summary>
        public void Run(float seconds)
        {
            // FrameTime is summed in a float, so Run(1) gives about 30 frames and float rounding
            // can add one; zero or negative seconds run none.
            for (float t = 0; t < seconds; t += FrameTime)
            {
                Frame();
            }
        }

        public void Execute(string line)
        {
            // Empty entries are dropped, so runs of spaces count as one; a blank line, or one
            // whose first word starts with #, is skipped with no output.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return;
            }
            try
            {
                // A missing word gives IndexOutOfRangeException, a bad number FormatException, and
                // an unknown key or object name ArgumentException; these are reported as a bad
                // command below, while any other exception reaches the caller.
                switch (words[0])
                {
                    case "press": Press(words[1]); break;
                    // Every word after the name is joined with single spaces, so a value may hold
                    // spaces, though runs of them shrink: "set NameInput a   b" sets "a b".
                    case "set": Set(words[1], string.Join(" ", words, 2, words.Length - 2)); break;
                    // The first number picks the grid: 1 for grid 1, any other value for grid 2.
                    case "click": Click(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3])); break;
                    case "drag": Drag(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]), int.Parse(words[5])); break;
                    // Key names match without regard to case, so "key escape" and "key Escape" are
                    // the same.
                    case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
                    // Parsed with the invariant culture, so "0.5" reads the same on every locale.
                    case "wait": Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                    // Flushed so the picture reaches a pipe before the next command is read.
                    case "show": Out.Write(Show()); Out.Flush(); break;
                    // No frame runs after quitting; setting Quitted ends Program's loop.
                    case "quit": Engine.Quit(); Quitted = true; break;
                    case "turn": Turn(); break;
                    default: Out.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                Out.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
        }

        /// <summary>The object of that name in the scene, or else the first holding a component of that type name.</summary>
        public GameObject Find(string name)
        {
            // The name search comes first: a depth-first walk from the root, the root itself
            // included, that returns the first match in child order and also visits inactive
            // objects.
            GameObject found = FindByName(Root.transform, name);
            if (found == null)
            {
                // Passing true includes components on inactive objects; the match is on the bare
                // class name, without its namespace.
                foreach (Component component in Root.GetComponentsInChildren<Component>(true))
                {
                    if (component.GetType().Name == name)
                    {
                        return component.gameObject;
                    }
                }
                // Thrown as ArgumentException so Execute reports it as a bad command.
                throw new ArgumentException("no object " + name);
            }
            return found;
        }

        static GameObject FindByName(Transform parent, string name)
        {
            if (parent.name == name)
            {
                return parent.gameObject;
            }
            for (int i = 0; i < parent.childCount; i++)
            {
                GameObject found = FindByName(parent.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void Press(string name)
        {
            // Find throws when nothing matches, so a null here means the object exists but holds
            // no Button.
            Button button = Find(name).GetComponent<Button>();
            // Only an active, interactable button fires; its onClick listeners are called
            // directly, with no pointer input.
            if (button != null && button.gameObject.activeInHierarchy && button.interactable)
            {
                button.onClick.Invoke();
            }
            else
            {
                Out.WriteLine(name + " cannot be pressed");
            }
            // The frame runs whether or not the press happened.
            Frame();
        }

        public void Set(string name, string value)
        {
            GameObject go = Find(name);
            // The first matching control wins, in the order input field, toggle, dropdown, slider.
            if (go.GetComponent<InputField>() != null)
            {
                go.GetComponent<InputField>().text = value;
            }
            else if (go.GetComponent<Toggle>() != null)
            {
                // "1", "true" or "on" in any case turn the toggle on; any other value turns it
                // off.
                go.GetComponent<Toggle>().isOn = value == "1" || value.ToLowerInvariant() == "true" || value.ToLowerInvariant() == "on";
            }
            else if (go.GetComponent<Dropdown>() != null)
            {
                // The value is an option index, so "set ShipsDropdown 2" picks the third option.
                go.GetComponent<Dropdown>().value = int.Parse(value);
            }
            else if (go.GetComponent<Slider>() != null)
            {
                go.GetComponent<Slider>().value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                Out.WriteLine(name + " holds no value to set");
            }
            Frame();
        }

        Vector3 CellScreenPoint(int grid, int col, int row)
        {
            GameGrid gameGrid = grid == 1 ? GameLinker.Instance.m_Player1Grid : GameLinker.Instance.m_Player2Grid;
            // The cell's world position is projected through Camera.main, so the screen point
            // depends on where the main camera stands at that moment.
            return Camera.main.WorldToScreenPoint(gameGrid.Cell(col, row).transform.position);
        }

        public void Click(int grid, int col, int row)
        {
            // Each input change gets its own frame, so code that reads input once a frame sees the
            // pointer move, the button go down and the button come up separately; the last extra
            // frame lets the response run.
            Input.mousePosition = CellScreenPoint(grid, col, row);
            Frame();
            Input.SetKey(KeyCode.Mouse0, true);
            Frame();
            Input.SetKey(KeyCode.Mouse0, false);
            Frame();
            Frame();
        }

        public void Drag(int grid, int col, int row, int col2, int row2)
        {
            Input.mousePosition = CellScreenPoint(grid, col, row);
            Frame();
            Input.SetKey(KeyCode.Mouse0, true);
            // The button stays down until game time has gained the long-hold duration plus 0.2 s,
            // e.g. 0.7 s for a 0.5 s hold, so the hold counts as long before the pointer moves.
            float holdUntil = Time.time + GameLinker.Instance.m_PlacementControls.m_LongHoldDuration + 0.2f;
            while (Time.time < holdUntil)
            {
                Frame();
            }
            Frame();
            // The pointer moves to the target cell while still held and is released two frames
            // later.
            Input.mousePosition = CellScreenPoint(grid, col2, row2);
            Frame();
            Frame();
            Input.SetKey(KeyCode.Mouse0, false);
            Frame();
            Frame();
        }

        public void Key(KeyCode key)
        {
            // Down for one frame, up for the next.
            Input.SetKey(key, true);
            Frame();
            Input.SetKey(key, false);
            Frame();
        }

        /// <summary>Turns the phone: the screen's width and height are swapped.</summary>
        public void Turn()
        {
            int width = Screen.width;
            Screen.width = Screen.height;
            Screen.height = width;
            // The frame after the swap lets scripts that read the screen size react before the
            // next command.
            Frame();
        }

        /// <summary>Both grids (~ water, S visible ship, X hit, o miss), the text of every active Text, then the
        /// value of every active control, icon and camera.</summary>
        public string Show()
        {
            StringBuilder sb = new StringBuilder();
            GameGrid[] grids = { GameLinker.Instance.m_Player1Grid, GameLinker.Instance.m_Player2Grid };
            sb.AppendLine("   grid 1       grid 2");
            // Rows are printed from the highest down, so row 0 is at the bottom; the row count
            // comes from grid 1 and the column footer assumes 10 columns.
            for (int row = grids[0].m_Rows - 1; row >= 0; row--)
            {
                sb.Append(row).Append(' ');
                foreach (GameGrid grid in grids)
                {
                    sb.Append(' ');
                    for (int col = 0; col < grid.m_Columns; col++)
                    {
                        sb.Append(CellChar(grid.Cell(col, row)));
                    }
                    sb.Append("  ");
                }
                sb.AppendLine();
            }
            sb.AppendLine("   0123456789   0123456789");
            // Without the true flag only Texts on active objects are listed, and empty ones are
            // left out; line breaks are flattened so each text fills one line.
            foreach (Text text in Root.GetComponentsInChildren<Text>())
            {
                if (!string.IsNullOrEmpty(text.text))
                {
                    sb.Append(text.name).Append(": ").AppendLine(text.text.Replace("\n", " ") + Mesh(text));
                }
            }
            // Each component is checked on its own, so one object can give several lines, e.g. an
            // Image's icon and its Button's colour.
            foreach (Component component in Root.GetComponentsInChildren<Component>())
            {
                string value = Value(component);
                if (value != null)
                {
                    sb.Append(component.name).Append(": ").AppendLine(value);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first matching case wins, so a disabled button reports "disabled" and not its
        /// colour. Null means nothing to show, as for a dropdown with no options, an image with no
        /// sprite or a disabled camera.
        /// </summary>
        static string Value(Component c)
        {
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            if (c is InputField field) return "[" + field.text + "]";
            if (c is Toggle toggle) return toggle.isOn ? "on" : "off";
            if (c is Dropdown dropdown) return dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : null;
            if (c is Slider slider) return slider.value.ToString(inv);
            if (c is Image image && image.sprite != null) return "icon " + image.sprite.name;
            if (c is Button button && !button.interactable) return "disabled";
            // A white normal colour is left out.
            if (c is Button coloured && !coloured.colors.normalColor.Equals(Color.white)) return "colour " + Hex(coloured.colors.normalColor);
            if (c is CanvasScaler scaler) return string.Format(inv, "reference resolution {0} x {1}, match {2}", scaler.referenceResolution.x, scaler.referenceResolution.y, scaler.matchWidthOrHeight);
            if (c is Camera camera && camera.enabled)
            {
                Vector3 p = camera.transform.position;
                // Rounded to whole units, e.g. (0, 3000, 750).
                return string.Format(inv, "camera at ({0:0}, {1:0}, {2:0})", p.x, p.y, p.z);
            }
            return null;
        }

        /// <summary>
        /// The Color is taken as Color32, 0 to 255 a channel, so Color.red gives #FF0000FF.
        /// </summary>
        static string Hex(Color32 c)
        {
            return "#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }

        // The renderer's part for a text with mesh effects: its quad (two triangles, vertices 1, 2 and 3 on
        // top) in the text's colour, run through the effects; gives the vertex count and the colours.
        static string Mesh(Text text)
        {
            VertexHelper mesh = null;
            // GetComponentsInChildren also returns effects on child objects; those are skipped so
            // only the text's own effects count.
            foreach (BaseMeshEffect effect in text.GetComponentsInChildren<BaseMeshEffect>())
            {
                if (effect.gameObject != text.gameObject)
                {
                    continue;
                }
                // The quad is built once, on the first effect, and every later effect works on the
                // same mesh, so the effects apply one after another in component order.
                if (mesh == null)
                {
                    mesh = new VertexHelper();
                    System.Collections.Generic.List<UIVertex> quad = new System.Collections.Generic.List<UIVertex>();
                    // Two triangles, (0,0) (0,1) (1,1) and (1,1) (1,0) (0,0); vertices 1, 2 and 3
                    // have y = 1.
                    float[] xs = { 0f, 0f, 1f, 1f, 1f, 0f };
                    float[] ys = { 0f, 1f, 1f, 1f, 0f, 0f };
                    for (int i = 0; i < 6; i++)
                    {
                        quad.Add(new UIVertex { position = new Vector3(xs[i], ys[i], 0f), color = text.color });
                    }
                    mesh.AddUIVertexTriangleStream(quad);
                }
                effect.ModifyMesh(mesh);
            }
            // A text with no effect of its own adds nothing to its line.
            if (mesh == null)
            {
                return "";
            }
            System.Collections.Generic.List<UIVertex> vertices = new System.Collections.Generic.List<UIVertex>();
            mesh.GetUIVertexStream(vertices);
            System.Collections.Generic.List<string> colours = new System.Collections.Generic.List<string>();
            foreach (UIVertex vertex in vertices)
            {
                // Each colour is listed once, in the order first met.
                if (!colours.Contains(Hex(vertex.color)))
                {
                    colours.Add(Hex(vertex.color));
                }
            }
            return " [mesh of " + vertices.Count + " vertices: " + string.Join(" ", colours) + "]";
        }

        static char CellChar(GridCell cell)
        {
            // activeSelf reads the peg's own flag, not whether its parents are active.
            bool landed = cell.m_Peg.gameObject.activeSelf;
            // A hit is checked before a miss, so a cell flagged as both shows X.
            if (landed && cell.m_HitSomething)
            {
                return 'X';
            }
            if (landed && cell.m_HitNothing)
            {
                return 'o';
            }
            // A ship shows as S only when IsVisible says so; otherwise the cell shows as water.
            return cell.m_Ship != null && cell.m_Ship.IsVisible() ? 'S' : '~';
        }
    }
}
