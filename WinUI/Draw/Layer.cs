/*
 * Turns a text definition into named drawing functions grouped into layers, and paints them with
 * GDI+. PreDefHelpers.FromString splits the text into a version, picture entries and layers. Each
 * layer's functions are parsed into a Function that holds a shape type, colours and a list of
 * FPosition coordinate sources, and RefreshDic indexes them by name. At draw time a Params value
 * picks a function by name and supplies the int, float and string arrays that the positions read
 * from. One definition can therefore be redrawn with different numbers, mouse positions or window
 * sizes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace WinUI.Draw
{
    /// <summary>
    /// Holds one layer's functions: FuncList keeps the parsed order and funcDic is the name index
    /// that Draw looks up, so RefreshDic must run after FuncList changes.
    /// </summary>
    public class SLayer
    {
        public bool IsErr = false;
        /// <summary>
        /// Set by ParseLayer from the layer's first line; a first line that doesn't parse as a
        /// float drops the whole layer.
        /// </summary>
        public float Opacity = 0;
        public List<Function> FuncList = new List<Function>();
        private Dictionary<string, Function> funcDic = new Dictionary<string, Function>();

        /// <summary>
        /// Rebuilds the name index from FuncList; with duplicate names the later entry wins in the
        /// index while both stay in the list.
        /// </summary>
        public void RefreshDic()
        {
            funcDic.Clear();
            FuncList.ForEach(item => funcDic[item.Name] = item);
        }
        /// <summary>
        /// Paints the function named by pa.Function, resolving its coordinates through getInt. An
        /// empty name draws nothing, and a name missing from funcDic makes the indexer throw
        /// KeyNotFoundException. width and height scale the 'w' and 'h' positions.
        /// </summary>
        internal void Draw(Graphics g, Params pa, Point mouse, int width, int height)
        {
            if (string.IsNullOrEmpty(pa.Function))
            {
                return;
            }
            Function func = funcDic[pa.Function];
            // i carries the last resolved x and j the last resolved y, so an 'o' position offsets
            // from the previous coordinate on the same axis.
            int i = 0;
            int j = 0;

            switch (func.Type)
            {
                case DrawType.Line:
                    // Positions are read as x,y pairs, so at least two points are needed, and an
                    // unpaired last entry is skipped; AddLines joins consecutive points into an
                    // open polyline.
                    if (func.Pos.Count >= 4)
                    {
                        using (Pen p = new Pen(func.Color, func.PenWidth))
                        {
                            using (System.Drawing.Drawing2D.GraphicsPath GraphPath = new System.Drawing.Drawing2D.GraphicsPath())
                            {
                                List<Point> ps = new List<Point>();
                                for (int l = 0; l + 1 < func.Pos.Count; l += 2)
                                {
                                    ps.Add(new Point(getInt(func.Pos[l], pa, mouse, width, height, ref i)
                                    , getInt(func.Pos[l + 1], pa, mouse, width, height, ref j)));

                                }
                                GraphPath.AddLines(ps.ToArray());
                                g.DrawPath(p, GraphPath);
                            }
                        }
                    }
                    break;
                case DrawType.Rect:
                    {
                    // Corners may come in any order: (100,50) and (20,80) give left 20, top 50,
                    // right 100, bottom 80. w and h hold the larger coordinates and are passed as
                    // right and bottom, not as a width and height.
                    int x1 = getInt(func.Pos[0], pa, mouse, width, height, ref i);
                    int y1 = getInt(func.Pos[1], pa, mouse, width, height, ref j);
                    int x2 = getInt(func.Pos[2], pa, mouse, width, height, ref i);
                    int y2 = getInt(func.Pos[3], pa, mouse, width, height, ref j);
                    int x = x1 < x2 ? x1 : x2;
                    int y = y1 < y2 ? y1 : y2;
                    int w = x1 > x2 ? x1 : x2;
                    int h = y1 > y2 ? y1 : y2;
                    // Fill is painted before the outline so the border stays visible on top.
                    if (func.IsFill)
                    {
                        using (Brush b = new SolidBrush(func.FillColor))
                        {
                            g.FillRectangle(b, Rectangle.FromLTRB(x, y, w, h));
                        }
                    }
                    using (Pen p = new Pen(func.Color, func.PenWidth))
                    {
                        g.DrawRectangle(p, Rectangle.FromLTRB(x, y, w, h));
                    }
                    break;
                    }
                case DrawType.Ellipse:
                    if (func.IsFill)
                    {
                        using (Brush b = new SolidBrush(func.FillColor))
                        {
                            // Positions are resolved twice, once for fill and once for outline;
                            // i and j start fresh for the outline so an 'o' offset lands on the fill.
                            g.FillEllipse(b, Rectangle.FromLTRB(getInt(func.Pos[0], pa, mouse, width, height, ref i)
                                , getInt(func.Pos[1], pa, mouse, width, height, ref j)
                                , getInt(func.Pos[2], pa, mouse, width, height, ref i)
                                , getInt(func.Pos[3], pa, mouse, width, height, ref j)));
                        }
                    }
                    i = 0;
                    j = 0;
                    using (Pen p = new Pen(func.Color, func.PenWidth))
                    {
                        g.DrawEllipse(p, Rectangle.FromLTRB(getInt(func.Pos[0], pa, mouse, width, height, ref i)
                            , getInt(func.Pos[1], pa, mouse, width, height, ref j)
                            , getInt(func.Pos[2], pa, mouse, width, height, ref i)
                            , getInt(func.Pos[3], pa, mouse, width, height, ref j)));
                    }
                    break;
                case DrawType.Polygon:
                    // Three points (six entries) is the minimum for a polygon; DrawPolygon closes
                    // the shape back to the first point, unlike the Line case.
                    if (func.Pos.Count >= 6)
                    {
                        List<Point> ps = new List<Point>();
                        for (int l = 0; l + 1 < func.Pos.Count; l += 2)
                        {
                            ps.Add(new Point(getInt(func.Pos[l], pa, mouse, width, height, ref i)
                            , getInt(func.Pos[l + 1], pa, mouse, width, height, ref j)));

                        }

                        if (func.IsFill)
                        {
                            using (Brush b = new SolidBrush(func.FillColor))
                            {
                                g.FillPolygon(b, ps.ToArray());
                            }
                        }
                        using (Pen p = new Pen(func.Color, func.PenWidth))
                        {
                            g.DrawPolygon(p, ps.ToArray());
                        }
                    }
                    break;
                case DrawType.Text:
                    // ParamString[0] is the text. When ParamString[1] has exactly two characters
                    // it sets vertical then horizontal alignment, e.g. "cl" centres vertically and
                    // aligns left.
                    if (pa.ParamString.Length > 0)
                    {
                        using (Brush b = new SolidBrush(func.Color))
                        {
                            using (StringFormat format = new StringFormat())
                            {
                                format.LineAlignment = StringAlignment.Center;
                                format.Alignment = StringAlignment.Center;
                                if (pa.ParamString.Length > 1 && pa.ParamString[1].Length == 2)
                                {
                                    format.LineAlignment = getStringAlignment(pa.ParamString[1][0]);
                                    format.Alignment = getStringAlignment(pa.ParamString[1][1]);
                                }
                                // Two positions anchor the text at a point, aligned around it by
                                // format. Four positions give a box, normalized as in Rect, inside
                                // which overlong text is cut with an ellipsis. Any other count
                                // draws nothing.
                                if (func.Pos.Count == 2)
                                {
                                    int x = getInt(func.Pos[0], pa, mouse, width, height, ref i);
                                    int y = getInt(func.Pos[1], pa, mouse, width, height, ref j);
                                    g.DrawString(pa.ParamString[0], SystemFonts.DefaultFont, b, x, y, format);
                                }
                                else if (func.Pos.Count == 4)
                                {
                                    format.Trimming = StringTrimming.EllipsisCharacter;
                                    int x1 = getInt(func.Pos[0], pa, mouse, width, height, ref i);
                                    int y1 = getInt(func.Pos[1], pa, mouse, width, height, ref j);
                                    int x2 = getInt(func.Pos[2], pa, mouse, width, height, ref i);
                                    int y2 = getInt(func.Pos[3], pa, mouse, width, height, ref j);
                                    int x = x1 < x2 ? x1 : x2;
                                    int y = y1 < y2 ? y1 : y2;
                                    int w = x1 > x2 ? x1 : x2;
                                    int h = y1 > y2 ? y1 : y2;
                                    g.DrawString(pa.ParamString[0], SystemFonts.DefaultFont, b, Rectangle.FromLTRB(x, y, w, h), format);
                                }
                            }


                        }


                    }
                    break;
                default:
                    return;
            }


        }
        private int getInt(FPosition setting, Params pa, Point mouse, int FormWidth, int FormHeight, ref int last)
        {
            int v = 0;
            switch (setting.Type)
            {
                case 'x':
                    v = mouse.X;
                    break;
                case 'y':
                    v = mouse.Y;
                    break;
                case 'i':
                    v = pa.ParamInt[setting.Index];
                    break;
                case 'f':
                    v = (int)pa.ParamFloat[setting.Index];
                    break;
                case 'w':
                    v = (int)(pa.ParamFloat[setting.Index] * FormWidth);
                    break;
                case 'h':
                    v = (int)(pa.ParamFloat[setting.Index] * FormHeight);
                    break;
                case 'o':
                    v = last + pa.ParamInt[setting.Index];
                    break;
                default:
                    break;
            }
            last = v;
            return v;
        }
        /// <summary>
        /// Same resolution as getInt but keeps the fractional value; last still receives the value
        /// truncated to int.
        /// </summary>
        private float getFloat(FPosition setting, Params pa, Point mouse, int FormWidth, int FormHeight, ref int last)
        {
            float v = 0;
            switch (setting.Type)
            {
                case 'x':
                    v = mouse.X;
                    break;
                case 'y':
                    v = mouse.Y;
                    break;
                case 'i':
                    v = pa.ParamInt[setting.Index];
                    break;
                case 'f':
                    v = pa.ParamFloat[setting.Index];
                    break;
                case 'w':
                    v = pa.ParamFloat[setting.Index] * FormWidth;
                    break;
                case 'h':
                    v = pa.ParamFloat[setting.Index] * FormHeight;
                    break;
                case 'o':
                    v = last + pa.ParamInt[setting.Index];
                    break;
                default:
                    break;
            }
            last = (int)v;
            return v;
        }

        /// <summary>
        /// Maps 'l' to Near and 'r' to Far; any other character, including 'c', centres.
        /// </summary>
        private StringAlignment getStringAlignment(char i)
        {
            switch (i)
            {
                case 'l':
                    return StringAlignment.Near;
                case 'r':
                    return StringAlignment.Far;
                default:
                    return StringAlignment.Center;
            }
        }
    }

    /// <summary>
    /// One parsed drawing command. Color is the outline or text colour, and FillColor is used only
    /// when IsFill is set. Pos lists coordinate sources read in x,y order and stays null unless a
    /// -p option was given.
    /// </summary>
    public class Function
    {
        public bool IsFill = false;
        public string Name { get; set; }
        public DrawType Type { get; set; }

        public List<FPosition> Pos { get; set; }
        public Color Color = Color.Red;
        public int PenWidth = 5;
        public Color FillColor = Color.Red;
    }
    public static class PreDefHelpers
    {
        /// <summary>
        /// Expects '#' followed by the version, then lines before the first '-' holding 'p:'
        /// picture entries, then layers separated by "s:". A missing '#', newline or '-' returns an
        /// empty PreDef. Any exception inside is logged and the PreDef filled so far is returned.
        /// </summary>
        public static PreDef FromString(string s)
        {
            PreDef pre = new PreDef();
            try
            {
                char[] sl = new char[] { '\n' };

                int posVersion = s.IndexOf('#');
                int posPictures = s.IndexOf('\n');
                int slStart = s.IndexOf('-');
                if (posPictures < 0 || slStart < 0 || posVersion < 0)
                {
                    CSInterface.UILog.Debug("predef格式错误");
                    return pre;
                }
                pre.Version =int.Parse( s.Substring(posVersion + 1, posPictures));
                // Only the 'p' key is recognized; other keyed lines and lines without ':' are
                // skipped, and splitting with a limit of 2 keeps any further colons in the value.
                foreach (var item in s.Substring(posPictures, slStart - posPictures).Split(sl, StringSplitOptions.RemoveEmptyEntries))
                {
                    var arr = item.Split(new char[] { ':' }, 2);
                    if (arr.Length >= 2)
                    {
                        switch (arr[0])
                        {
                            case "p":
                                pre.Pictures.Add(ParsePicture(arr[1].TrimStart('\r', '\n')));
                                break;
                            default:
                                break;
                        }
                    }

                }
                // Each "s:" chunk becomes one layer; chunks that ParseLayer rejects are dropped
                // rather than aborting the whole definition.
                foreach (string slstr in s.Substring(slStart + 1).Split(new string[] { "s:" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    SLayer layer = ParseLayer(slstr.TrimStart('\r', '\n'));
                    if (layer != null)
                    {
                        pre.SLayers.Add(layer);
                    }
                }
            }
            catch (Exception ex)
            {
                CSInterface.UILog.Error(ex);
            }

            return pre;
        }

        private static Function ParseFunction(string s)
        {
            Function func = new Function();
            string[] strs = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (strs.Length <= 1)
            {
                return func;
            }
            func.Name = strs[0];
            func.Color = Color.Red;
            func.PenWidth = 5;
            for (int i = 1; i < strs.Length - 1; i += 2)
            {
                switch (strs[i])
                {
                    case "-t":
                        func.Type = ParseDrawType(strs[i + 1]);
                        break;
                    case "-p":
                        func.Pos = ParsePosition(strs[i + 1]);
                        break;
                    case "-f":
                        func.IsFill = strs[i + 1] == "1";
                        break;
                    case "-c":
                        func.Color = ColorTranslator.FromHtml(strs[i + 1]);
                        break;
                    case "-fc":
                        func.FillColor = ColorTranslator.FromHtml(strs[i + 1]);
                        break;
                    case "-w":
                        int w;
                        if (int.TryParse(strs[i + 1], out w))
                        {
                            func.PenWidth = w;
                        }
                        break;
                    default:
                        break;
                }
            }
            return func;
        }


        /// <summary>
        /// The first line must be the opacity as a float, or the layer is rejected with null. Each
        /// later line that starts with "f:" after trimming adds a named function, and RefreshDic
        /// runs last so Draw can find the functions by name.
        /// </summary>
        private static SLayer ParseLayer(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            SLayer layer = new SLayer();
            string[] strs = s.Split('\n');
            if (!float.TryParse(strs[0], out layer.Opacity))
            {
                return null;
            }

            for (int i = 1; i < strs.Length; i++)
            {
                string str = strs[i].Trim();
                if (str.StartsWith("f:"))
                {
                    Function func = ParseFunction(str.Substring(2));
                    if (func.Name != null)
                    {
                        layer.FuncList.Add(func);
                    }
                }
            }
            layer.RefreshDic();
            return layer;
        }
        /// <summary>
        /// Expects exactly "name url" separated by a single space; any other shape yields a PicInfo
        /// with null fields, which FromString still adds.
        /// </summary>
        private static PicInfo ParsePicture(string s)
        {
            PicInfo info = new PicInfo();
            string[] strs = s.Split(' ');
            if (strs.Length == 2)
            {
                info.Name = strs[0];
                info.Url = strs[1];
            }
            return info;
        }

        private static List<FPosition> ParsePosition(string s)
        {
            List<FPosition> r = new List<FPosition>();
            string[] arr = s.Split(',');
            if (arr.Length < 1)
            {
                Console.WriteLine("坐标字符串解析错误");
                return r;
            }
            for (int i = 0; i < arr.Length; i++)
            {
                switch (arr[i][0])
                {
                    case '@':
                        if (arr[i].Length >= 3)
                        {
                            int n = 0;
                            // A non-numeric index leaves n at 0 rather than rejecting the entry.
                            int.TryParse(arr[i].Substring(2), out n);
                            r.Add(new FPosition() { Type = arr[i][1], Index = n });
                        }
                        else
                        {
                            Console.WriteLine("坐标字符串@参数解析错误");
                        }
                        break;
                    case 'm':
                        if (arr[i].Length >= 2)
                        {
                            r.Add(new FPosition() { Type = arr[i][1] });

                        }
                        else
                        {
                            Console.WriteLine("坐标字符串m参数解析错误");
                        }
                        break;
                    default:
                        Console.WriteLine("坐标字符串参数解析错误");
                        break;
                }
            }

            return r;
        }
        /// <summary>
        /// Single-letter shape codes; anything else gives None, which Draw ignores.
        /// </summary>
        private static DrawType ParseDrawType(string s)
        {
            switch (s)
            {
                case "r":
                    return DrawType.Rect;
                case "l":
                    return DrawType.Line;
                case "e":
                    return DrawType.Ellipse;
                case "p":
                    return DrawType.Polygon;
                case "t":
                    return DrawType.Text;
                default:
                    return DrawType.None;
            }
        }
    }

    public enum DrawType
    {
        None,
        Rect,
        Line,
        Ellipse,
        Polygon,
        Text,
    }

    /// <summary>
    /// Type selects the getInt source and Index picks the element of the matching Params array;
    /// Index is not read for the mouse types.
    /// </summary>
    public struct FPosition
    {
        public char Type;
        public int Index;
    }
    /// <summary>
    /// Result of FromString; Version stays 0 and the lists stay empty when the header is missing.
    /// </summary>
    public class PreDef
    {
        public int Version=0;
        public List<PicInfo> Pictures=new List<PicInfo>();
        public List<SLayer> SLayers=new List<SLayer>();
    }
    public struct PicInfo
    {
        public string Name;
        public string Url;
    }
}
