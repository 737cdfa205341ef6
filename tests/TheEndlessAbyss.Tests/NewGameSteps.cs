using System;
using System.Collections;
using System.Reflection;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>
    /// Script steps shared by the new-game, exploring, talking and warp tests: the way from the start
    /// screen to exploring the campsite as a player goes it, keys held until something happens,
    /// and reads of what the game drew last.
    /// </summary>
    static class NewGameSteps
    {
        /// <summary>Start screen → Title → Start → Easy → the "Prologue" credits, skipped with Space → the name screen.</summary>
        public static IEnumerable ToNameScreen(GameRunner g)
        {
            yield return g.WaitFor(Main.CurrentState.Start); // after the fade-in
            yield return g.Press(Keys.Space);
            yield return g.WaitFor(Main.CurrentState.Title);
            yield return g.Press(Keys.Space); // Start
            yield return g.Press(Keys.Space); // Easy
            yield return g.WaitFor(Main.CurrentState.Credits);
            Assert.Equal("Prologue", g.Get<Credits>("credits").name);
            yield return g.WaitUntil(() => g.Get<Credits>("credits").timer == 0, "the credits to take input");
            yield return g.Press(Keys.Space);
            yield return g.WaitFor(Main.CurrentState.NameSelect);
            yield return g.WaitUntil(() => g.Get<NameSelector>("nameSelector").timer == 0, "the name screen to take input");
        }

        /// <summary>Clears the name on the name screen with Backspace, one tap a letter.</summary>
        public static IEnumerable ClearName(GameRunner g)
        {
            NameSelector selector = g.Get<NameSelector>("nameSelector");
            for (int i = 0; i < 64 && selector.name.Length > 0; i++)
            {
                yield return g.Hold(Keys.Back, 1);
            }
            Assert.Equal("", selector.name);
        }

        /// <summary>From the start screen to exploring the campsite as a hero named <paramref name="name"/>.</summary>
        public static IEnumerable ToExplore(GameRunner g, string name = "Ada")
        {
            yield return ToNameScreen(g);
            yield return ClearName(g);
            yield return g.Type(name);
            yield return g.Press(Keys.Enter);
            yield return g.WaitFor(Main.CurrentState.Explore);
            Assert.Equal(name, g.Get<Player>("player").name);
        }

        /// <summary>Holds a key down until the condition holds (checked at the start of each Update), then releases it.</summary>
        public static IEnumerable HoldUntil(GameRunner g, Keys key, Func<bool> condition, string what, int timeoutFrames = 600)
        {
            KeyDown(key);
            try
            {
                yield return g.WaitUntil(() => Keyboard.GetState().IsKeyDown(key), key + " down");
                yield return g.WaitUntil(condition, what, timeoutFrames);
            }
            finally
            {
                KeyUp(key);
            }
            yield return g.WaitUntil(() => Keyboard.GetState().IsKeyUp(key), key + " up");
        }

        static readonly MethodInfo PushKey = typeof(GameRunner).GetMethod("PushKey", BindingFlags.NonPublic | BindingFlags.Static);

        public static void KeyDown(Keys key)
        {
            PushKey.Invoke(null, new object[] { key, true });
        }

        public static void KeyUp(Keys key)
        {
            PushKey.Invoke(null, new object[] { key, false });
        }

        /// <summary>The 640x480 frame the game drew last (its render target), row by row from the top.</summary>
        public static Color[] LastFrame(GameRunner g)
        {
            Color[] pixels = new Color[640 * 480];
            g.target.GetData(pixels);
            return pixels;
        }

        public static Color At(Color[] frame, int x, int y)
        {
            return frame[x + y * 640];
        }

        /// <summary>How many pixels are within <paramref name="tolerance"/> of the colour in each channel.</summary>
        public static int CountNear(Color[] frame, Color color, int tolerance)
        {
            int n = 0;
            foreach (Color c in frame)
            {
                if (Math.Abs(c.R - color.R) <= tolerance && Math.Abs(c.G - color.G) <= tolerance && Math.Abs(c.B - color.B) <= tolerance)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>The map's NPC of that name.</summary>
        public static Npc Npc(GameRunner g, string name)
        {
            Npc npc = g.Get<Map>("map").npcs.Find(n => n.name == name);
            Assert.True(npc != null, "no NPC " + name + " on " + g.Get<Map>("map").name);
            return npc;
        }

        /// <summary>True when the hero stands where Space talks to the NPC (their collision boxes meet).</summary>
        public static bool CanTalkTo(GameRunner g, Npc npc)
        {
            return g.Get<Player>("player").collision.Intersects(npc.collision);
        }
    }
}
