using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

// One game at a time: the game keeps its state in statics and owns the SDL window.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TheEndlessAbyss.Tests
{
    /// <summary>
    /// Runs the real game (under Xvfb) and drives it with a script: an iterator that yields
    /// null to let one frame (Update) pass, or another step (Wait, WaitFor, Hold, Press, Type)
    /// to run it to its end. The script runs at the start of each Update, before the game's.
    /// Keys are real SDL key events, which MonoGame turns into Keyboard.GetState().
    /// A finished script quits the game; an exception in it fails the test and quits too.
    /// </summary>
    public class GameRunner : Main
    {
        /// <summary>Frames to wait after a press: the game ignores input for 300 ms (19 frames) after most presses.</summary>
        public const int InputDelay = 20;

        public int Frame { get; private set; }
        /// <summary>
        /// Tells a script that ran out from a game that quit by itself, and keeps Exit from being
        /// called again in later Updates.
        /// </summary>
        bool scriptFinished;

        /// <summary>
        /// The running step is on top. When it ends it is popped, and its parent resumes in the
        /// same frame.
        /// </summary>
        readonly Stack<IEnumerator> script = new Stack<IEnumerator>();
        readonly int maxFrames;
        Exception error;

        GameRunner(int maxFrames)
        {
            this.maxFrames = maxFrames;
            // Update then gets the game time of one 60 Hz step (see Update), as with the fixed step, but
            // MonoGame neither sleeps between frames nor runs catch-up Updates between two keyboard polls:
            // frames are exact on a slow machine too, and the game runs as fast as it draws.
            IsFixedTimeStep = false;
        }

        /// <summary>
        /// Resets the statics the game starts from and runs the game until it quits: after the script's end,
        /// or, when <paramref name="gameQuits"/>, by itself before the script's end (which then fails the test).
        /// </summary>
        public static void Run(Func<GameRunner, IEnumerable> script, int maxFrames = 3600, bool gameQuits = false)
        {
            // The game reads Content and Data by relative paths from the build output.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // Statics keep their values from the previous game in this process, so every run is
            // put back on the title.
            Main.currentState = Main.CurrentState.Start;
            Guide.IsTrialMode = true;
            // Each run gets a fresh save folder, so saved games never carry over between tests.
            // The finally deletes it even when the test fails.
            StorageDevice.RootPath = Directory.CreateTempSubdirectory("tea-test-").FullName;
            try
            {
                using (GameRunner game = new GameRunner(maxFrames))
                {
                    game.script.Push(script(game).GetEnumerator());
                    game.Run();
                    if (game.error != null)
                    {
                        // Rethrows with the script's own stack trace.
                        ExceptionDispatchInfo.Throw(game.error);
                    }
                    // Passes only when exactly one of "the script finished" and "the game was to
                    // quit by itself" holds.
                    Assert.True(game.scriptFinished != gameQuits, gameQuits ? "The script ended but the game did not quit" : "The game quit before the script ended");
                }
            }
            finally
            {
                Directory.Delete(StorageDevice.RootPath, true);
            }
        }

        protected override void Update(GameTime gameTime)
        {
            if (error != null)
            {
                // After a failure the game gets no more Updates while Exit takes effect.
                return;
            }
            try
            {
                // Frames count from 1. The default 3600 is one minute of game time at 60 Hz.
                if (++Frame > maxFrames)
                {
                    throw new TimeoutException("The script did not finish in " + maxFrames + " frames");
                }
                Step();
            }
            catch (Exception e)
            {
                error = e;
                Exit();
                return;
            }
            // The game sees a steady clock. At frame 60, with the default 1/60 s step, the total
            // is 1 s and each Update gets 1/60 s, however long the real frame took.
            base.Update(new GameTime(TargetElapsedTime * Frame, TargetElapsedTime));
        }

        // Two MonoGame 3.8.3 leftovers would break the next game in this process:
        // - a disposed GL context is deleted only after the next frame, which is then the next game's
        //   first frame, after SDL_Quit closed the X display: Mesa crashes (SIGSEGV). Delete it now.
        // - the audio system stays marked initialized after its shutdown: the next game's sounds throw
        //   NoAudioHardwareException. Mark it uninitialized so that the next sound starts OpenAL again.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GraphicsDevice?.Dispose();
                typeof(GraphicsDevice).GetMethod("DisposeContexts", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            base.Dispose(disposing);
            FieldInfo audioState = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            audioState.SetValue(null, Enum.ToObject(audioState.FieldType, 0));
        }

        void Step()
        {
            while (script.Count > 0)
            {
                // A step that ends without yielding, such as Wait(0), costs no frame, and the loop
                // goes on with its parent.
                if (!script.Peek().MoveNext())
                {
                    script.Pop();
                }
                else if (script.Peek().Current is IEnumerable step)
                {
                    script.Push(step.GetEnumerator());
                }
                else
                {
                    // A null, or any other value that is not a step, ends the script's work for
                    // this frame.
                    return;
                }
            }
            if (!scriptFinished)
            {
                scriptFinished = true;
                Exit();
            }
        }

        /// <summary>Reads one of the game's private fields (map, player, menu, scene, shop...).</summary>
        public T Get<T>(string field)
        {
            // A misspelt field name makes GetField return null, and the call then throws
            // NullReferenceException.
            return (T)typeof(Main).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        public IEnumerable Wait(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
        }

        public IEnumerable WaitUntil(Func<bool> condition, string what, int timeoutFrames = 600)
        {
            for (int i = 0; !condition(); i++)
            {
                if (i >= timeoutFrames)
                {
                    throw new TimeoutException("Waited " + timeoutFrames + " frames for " + what + " (state: " + Main.currentState + ")");
                }
                yield return null;
            }
        }

        public IEnumerable WaitFor(Main.CurrentState state, int timeoutFrames = 600)
        {
            return WaitUntil(() => Main.currentState == state, "state " + state, timeoutFrames);
        }

        /// <summary>Holds a key down for the given number of the game's Updates, then releases it.</summary>
        public IEnumerable Hold(Keys key, int frames)
        {
            PushKey(key, true);
            // The event shows only at MonoGame's next poll. The frame in which the key reads as
            // down is the first held frame, hence frames - 1.
            yield return WaitUntil(() => Keyboard.GetState().IsKeyDown(key), key + " down");
            // With frames at 0 or less this waits nothing, so the key is still held for one frame.
            yield return Wait(frames - 1);
            PushKey(key, false);
            yield return WaitUntil(() => Keyboard.GetState().IsKeyUp(key), key + " up");
        }

        /// <summary>Taps a key, then waits long enough for the game to take the next input.</summary>
        public IEnumerable Press(Keys key, int waitFrames = InputDelay)
        {
            yield return Hold(key, 1);
            yield return Wait(waitFrames);
        }

        /// <summary>Types letters, digits and spaces; capitals with the left Shift key held.</summary>
        public IEnumerable Type(string text)
        {
            foreach (char c in text)
            {
                // Relies on Keys.A to Keys.Z and Keys.D0 to Keys.D9 being consecutive. Any other
                // character maps to a wrong key.
                Keys key = c == ' ' ? Keys.Space : char.IsDigit(c) ? Keys.D0 + (c - '0') : Keys.A + (char.ToUpperInvariant(c) - 'A');
                if (char.IsUpper(c))
                {
                    // Shift's key-down is queued before the letter's, so SDL delivers it first and
                    // it stays down across the letter's press.
                    PushKey(Keys.LeftShift, true);
                }
                yield return Hold(key, 1);
                if (char.IsUpper(c))
                {
                    PushKey(Keys.LeftShift, false);
                }
            }
        }

        // SDL_KeyboardEvent inside the 56-byte SDL_Event union (SDL 2): type, timestamp, windowID,
        // state, repeat, 2 padding bytes, then SDL_Keysym { scancode, sym, mod, unused }.
        // MonoGame 3.8.3 (SdlGamePlatform) reads only the type and keysym.sym.
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        struct SdlKeyboardEvent
        {
            /// <summary>
            /// 0x300 is SDL_KEYDOWN and 0x301 SDL_KEYUP. State follows type, timestamp and windowID
            /// (4 bytes each), at 12. Keysym starts at 16, after state, repeat and padding, and sym
            /// comes after its 4-byte scancode, at 20.
            /// </summary>
            [FieldOffset(0)] public uint Type;
            [FieldOffset(12)] public byte State;
            [FieldOffset(20)] public int Sym;
        }

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_PushEvent(ref SdlKeyboardEvent e);

        // MonoGame's own SDL keycode -> Keys table (internal KeyboardUtil._map), turned around.
        static readonly Dictionary<Keys, int> Syms = ((Dictionary<int, Keys>)typeof(Game).Assembly
            .GetType("Microsoft.Xna.Framework.Input.KeyboardUtil")
            .GetField("_map", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            .GroupBy(pair => pair.Value).ToDictionary(g => g.Key, g => g.First().Key);

        /// <summary>Presses a key (an SDL key-down event) until <see cref="KeyUp"/>.</summary>
        internal void KeyDown(Keys key)
        {
            PushKey(key, true);
        }

        internal void KeyUp(Keys key)
        {
            PushKey(key, false);
        }

        static void PushKey(Keys key, bool down)
        {
            SdlKeyboardEvent e = new SdlKeyboardEvent { Type = down ? 0x300u : 0x301u, State = (byte)(down ? 1 : 0), Sym = Syms[key] };
            // SDL_PushEvent returns 1 when the event was queued, 0 when it was filtered out and a
            // negative number on error.
            if (SDL_PushEvent(ref e) != 1)
            {
                throw new InvalidOperationException("SDL_PushEvent failed for " + key);
            }
        }
    }
}
