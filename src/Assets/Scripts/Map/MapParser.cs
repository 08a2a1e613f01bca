/*
 * Parse reads the whole file and checks its header. It takes the third to seventh lines as the
 * ambient, baseplate and sky colours, the baseplate size and the sun intensity, then walks the
 * remaining lines once. A plain line makes a brick; a +KEY line changes the newest brick or, after
 * a >TEAM line, that team. Bricks are finished in a second loop, once their rotation is known.
 * Number and Numbers do all number parsing with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads a .brk file as MapExporter writes it: header, environment lines, then
/// bricks with their +NAME/+ROT/+SHAPE/+NOCOLLISION/+MODEL/+CLICKABLE lines and
/// >TEAM lines with +COLOR. Throws on a file it can't read.
/// </summary>
public static class MapParser
{
    public static Map Parse(string path)
    {
        string[] lines = File.ReadAllLines(path);
        // Seven lines are the header plus six environment lines; the second line is never read.
        if (lines.Length < 7 || !lines[0].StartsWith("B R I C K")) throw new InvalidDataException("Not a brick map: " + path);

        Map map = new Map();
        float[] ambient = Numbers(lines[2], 3);
        float[] baseplate = Numbers(lines[3], 4);
        float[] sky = Numbers(lines[4], 3);
        // Ambient and baseplate values are taken last-first, so "0.1 0.2 0.3" gives red 0.3, green
        // 0.2 and blue 0.1, and the baseplate's fourth number is its alpha; the sky is read in
        // order.
        map.AmbientColor = new Color(ambient[2], ambient[1], ambient[0]);
        map.BaseplateColor = new Color(baseplate[2], baseplate[1], baseplate[0], baseplate[3]);
        map.SkyColor = new Color(sky[0], sky[1], sky[2]);
        map.BaseplateSize = int.Parse(lines[5].Trim(), CultureInfo.InvariantCulture);
        map.SunIntensity = int.Parse(lines[6].Trim(), CultureInfo.InvariantCulture);

        // The file's corner and size depend on +ROT, which follows the brick line.
        List<(Brick brick, Vector3 corner, Vector3 size)> placed = new List<(Brick, Vector3, Vector3)>();
        Team team = null;
        for (int i = 7; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0) continue;

            if (line.StartsWith(">TEAM"))
            {
                team = new Team { TeamName = line.Substring(5).Trim() };
                map.Teams.Add(team);
            }
            else if (line.StartsWith("+"))
            {
                int space = line.IndexOf(' ');
                string key = space < 0 ? line : line.Substring(0, space);
                string value = space < 0 ? "" : line.Substring(space + 1).Trim();
                if (team != null)
                {
                    if (key == "+COLOR") { float[] c = Numbers(value, 3); team.TeamColor = new Color(c[0], c[1], c[2]); }
                    continue;
                }
                if (placed.Count == 0) throw new InvalidDataException("Line " + (i + 1) + ": property before any brick");
                Brick b = placed[placed.Count - 1].brick;
                switch (key)
                {
                    case "+NAME": b.Name = value; break;
                    // The file's rotation is rounded, negated and wrapped into 0..359: 90 gives
                    // 270, and -450 gives 90.
                    case "+ROT": b.Rotation = ((-(int)Math.Round(Number(value)) % 360) + 360) % 360; break;
                    case "+SHAPE": b.Shape = (Brick.ShapeType)Enum.Parse(typeof(Brick.ShapeType), value, true); break;
                    case "+NOCOLLISION": b.CollisionEnabled = false; break;
                    case "+MODEL": b.Model = value; break;
                    case "+CLICKABLE":
                        b.Clickable = true;
                        if (value.Length > 0) b.ClickDistance = Number(value);
                        break;
                }
            }
            else
            {
                // A brick line needs at least ten numbers: corner x y z, size x y z, red, green,
                // blue and transparency; any further numbers are ignored.
                float[] n = Numbers(line, 10);
                Brick b = new Brick
                {
                    BrickColor = new Color(n[6], n[7], n[8]),
                    Transparency = n[9]
                };
                placed.Add((b, new Vector3(n[0], n[1], n[2]), new Vector3(n[3], n[4], n[5])));
                team = null;
            }
        }

        foreach (var p in placed)
        {
            // The file's size is unrotated, so a quarter turn swaps its X and Y before Z-up
            // becomes Y-up. For example, size (2, 4, 1) at +ROT 90 gives Rotation 270;
            // CorrectScale(-270) swaps it to (4, 2, 1), and Scale becomes (4, 1, 2).
            p.brick.Scale = Utils.Math.SwapYZ(Utils.BB.CorrectScale(p.size, -p.brick.Rotation));
            // Corner (0, 0, 0) with size (2, 4, 1) gives a file-space centre of (1, 2, 0.5), so
            // Position is (1, 0.5, 2).
            p.brick.Position = Utils.Math.SwapYZ(p.corner + p.size / 2f);
            p.brick.ID = ++map.lastID;
            map.Bricks.Add(p.brick);
            map.MapElements.Add(p.brick.ID, p.brick);
        }
        return map;
    }

    static float Number(string s)
    {
        // With the invariant culture the decimal separator is always a dot, whatever the system
        // language; text that is not a number throws FormatException.
        return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    static float[] Numbers(string line, int count)
    {
        string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < count) throw new InvalidDataException("Expected " + count + " numbers: '" + line + "'");
        float[] values = new float[count];
        for (int i = 0; i < count; i++) values[i] = Number(parts[i]);
        return values;
    }
}
