using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>
    /// Talking to NPCs, and choices: Space beside an NPC plays his scene (Data/Scenes), Space pages it,
    /// the scene's handler in Main moves the NPC on to his next scene; the bandit's "Lets Battle" ends in a Yes/No choice.
    /// </summary>
    public class TalkingTests
    {
        [Fact]
        public void James_Conrad_plays_Meet_Alice_with_his_portrait_then_Alice_Went_Ahead()
        {
            // Each yield hands a step to GameRunner, and the next line runs only once that step is
            // done.
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Player player = g.Get<Player>("player");
                Npc james = Steps.Npc(g, "JamesConrad");
                yield return Steps.WalkTo(g, Keys.Right, james); // he stands east of the start on the same row
                yield return g.Press(Keys.Space);

                Scene scene = g.Get<Scene>("scene");
                // The pixel checked next is x=128, y=368 of the 640-wide frame: 80+48 and 320+48,
                // the centre of the 96x96 portrait.
                Assert.Equal(("Meet Alice", true, 0), (scene.handle, scene.on, scene.phase));
                // His portrait (green in System/Faces) at (80,320), 96x96, in the message box at y=304.
                Assert.Equal(new Color(60, 160, 60), Steps.LastFrame(g)[128 + 368 * 640]);

                // While the scene is on, the hero does not walk.
                Vector2 at = player.pos;
                yield return g.Hold(Keys.Left, 10);
                // Ten frames of Left must leave the hero exactly where he stood.
                Assert.Equal(at, player.pos);

                yield return g.Press(Keys.Space);
                // The first Space only pages to phase 1. The NPC's scenePlace stays 0 until the
                // scene ends.
                Assert.Equal((true, 1, 0), (scene.on, scene.phase, james.scenePlace));
                yield return g.Press(Keys.Space);
                // The second Space ends the scene, and its handler moves James on to scenePlace 1.
                Assert.Equal((false, 1), (scene.on, james.scenePlace));

                // The half-second delay after a talk does not run down while its scene is on: Space at once does nothing.
                yield return g.Press(Keys.Space, 0);
                // Space pressed with no wait while the delay is still held must not open a scene.
                Assert.False(g.Get<Scene>("scene").on);
                // Once the delay has run out, the next Space plays the scene at scenePlace 1.
                yield return Steps.Ready(g);
                yield return g.Press(Keys.Space);
                Assert.Equal(("Alice Went Ahead", true), (g.Get<Scene>("scene").handle, g.Get<Scene>("scene").on));
            }
        }

        [Fact]
        public void The_bandit_s_choice_moves_between_Yes_and_No_No_does_nothing_and_Yes_starts_a_battle()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                yield return Steps.BanditChoice(g);
                Choice choice = g.Get<Choice>("choice");
                // A new choice opens with the cursor on index 0, "Yes".
                Assert.Equal((true, "Yes", "No", 0), (choice.on, choice.text_1[0], choice.text_2[0], choice.currentChoice));

                // He stops walking while the choice is open.
                Npc bandit = Steps.Npc(g, "BattleBandit");
                Vector2 standing = bandit.pos;
                yield return g.Wait(10);
                Assert.Equal(standing, bandit.pos);

                // Up/Down move the cursor and stop at the ends.
                Keys[] moves = { Keys.Down, Keys.Down, Keys.Up, Keys.Up, Keys.Down };
                // These are the cursor positions expected after each move. The second Down stays
                // on 1 and the second Up stays on 0, so the cursor is clamped.
                int[] cursor = { 1, 1, 0, 0, 1 };
                for (int i = 0; i < moves.Length; i++)
                {
                    yield return g.Press(moves[i]);
                    Assert.Equal(cursor[i], choice.currentChoice);
                }

                // The last move left the cursor on 1, so this Space picks "No".
                yield return g.Press(Keys.Space); // No
                Assert.Equal((1, false), (choice.choiceMade, choice.on));
                // Sixty frames give the game time to act on the choice, yet it stays in Explore
                // with no enemies.
                yield return g.Wait(60);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Assert.Empty(g.Get<Map>("map").enemies);

                // "Lets Battle" again; Yes: LoadBattle(false), battle music, one or two Dream Wolves, a fade, then the Battle state.
                yield return Steps.Talk(g, "BattleBandit");
                yield return Steps.Page(g);
                Assert.True(g.Get<Choice>("choice").on);
                // The reopened choice starts on "Yes" again. State is read right after the press,
                // before the fade ends.
                yield return g.Press(Keys.Space, 0);
                Map map = g.Get<Map>("map");
                Assert.InRange(map.enemies.Count, 1, 2);
                Assert.All(map.enemies, e => Assert.Equal("Dream Wolf", e.name));
                Assert.False(Main.battleNonEscapable);
                Assert.Equal("It Comes", g.Get<TEA.Sound>("sound").bgm.Name);
                // The fade is running and its target is Battle.
                Assert.Equal((Main.CurrentState.Transition, Main.CurrentState.Battle), (Main.currentState, g.lastState));
                yield return g.WaitFor(Main.CurrentState.Battle, 120);
            }
        }
    }
}
