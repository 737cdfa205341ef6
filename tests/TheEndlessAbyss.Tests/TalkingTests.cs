using System;
using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>
    /// Job "Talking to NPCs, choices": Space beside an NPC plays his scene (Data/Scenes), Space pages it,
    /// the scene's handler in Main moves the NPC on to his next scene; the bandit's "Lets Battle" ends in a Yes/No choice.
    /// </summary>
    public class TalkingTests
    {
        // System/Faces: the hero's portrait is blue, James Conrad's green (Content/make_art.py).
        static readonly Color HeroFace = new Color(60, 90, 200);
        static readonly Color JamesFace = new Color(60, 160, 60);

        [Fact]
        public void James_Conrad_plays_Meet_Alice_with_portraits_then_Alice_Went_Ahead()
        {
            GameRunner game = GameRunner.Run(Script, 4000);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToExplore(g, "Ada");
                Player player = g.Get<Player>("player");
                Npc james = NewGameSteps.Npc(g, "JamesConrad");

                // He stands east of the start on the same row: walk up to him.
                Assert.Equal(player.pos.Y, james.pos.Y);
                yield return NewGameSteps.HoldUntil(g, Keys.Right, () => NewGameSteps.CanTalkTo(g, james), "the hero beside James", 120);
                yield return g.Press(Keys.Space);

                Scene scene = g.Get<Scene>("scene");
                Assert.Equal("Meet Alice", scene.handle);
                Assert.True(scene.on);
                Assert.Equal(0, scene.phase);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);

                // Phase 0: James's portrait and name in the message box at y=304.
                Assert.Equal("James Conrad", scene.header[0]);
                Assert.True(g.Get<Window>("window").faceSource.ContainsKey("James Conrad"));
                Color[] frame = NewGameSteps.LastFrame(g);
                Assert.Equal(JamesFace, NewGameSteps.At(frame, 128, 368)); // portrait at (80, 320), 96x96

                // While the scene is on, the hero does not walk.
                Vector2 at = player.pos;
                yield return g.Hold(Keys.Left, 10);
                Assert.Equal(at, player.pos);

                // Space: phase 1, the hero's line under the "<player>" header, with his portrait.
                yield return g.Press(Keys.Space);
                Assert.Same(scene, g.Get<Scene>("scene"));
                Assert.Equal(1, scene.phase);
                Assert.Equal("<player>", scene.header[1]);
                Assert.Equal("Ada", scene.header[1].Replace("<player>", player.name)); // as Scene.Draw writes it
                Assert.Equal(HeroFace, NewGameSteps.At(NewGameSteps.LastFrame(g), 128, 368));
                Assert.Equal(0, james.scenePlace);

                // Space: the scene ends, and its handler moves James on to his next scene.
                yield return g.Press(Keys.Space);
                Assert.False(scene.on);
                Assert.True(scene.end);
                Assert.Equal(1, james.scenePlace);
                Color[] after = NewGameSteps.LastFrame(g);
                Assert.NotEqual(JamesFace, NewGameSteps.At(after, 128, 368));
                Assert.NotEqual(HeroFace, NewGameSteps.At(after, 128, 368));

                // Next talk: "Alice Went Ahead". Talking again waits for the hero's half-second talk delay,
                // which does not run down while a scene is on: Space at once does nothing.
                yield return g.Press(Keys.Space, 0);
                Assert.False(g.Get<Scene>("scene").on);
                yield return ReadyToTalk(g);
                yield return g.Press(Keys.Space);
                scene = g.Get<Scene>("scene");
                Assert.Equal("Alice Went Ahead", scene.handle);
                Assert.True(scene.on);
                Assert.Equal("James Conrad", scene.header[0]);
                yield return g.Press(Keys.Space);
                Assert.False(scene.on);
                Assert.Equal(1, james.scenePlace);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            }
        }

        /// <summary>Waits out the delay after a talk (Player.attackTimer, 500 ms from the talk, counted outside scenes).</summary>
        static IEnumerable ReadyToTalk(GameRunner g)
        {
            return g.WaitUntil(() => g.Get<Player>("player").attackTimer == 0 && g.Get<Scene>("scene").timer == 0, "the hero ready to talk", 60);
        }

        /// <summary>Puts the hero just south of the bandit's walk and presses Space once the bandit is beside him.</summary>
        static IEnumerable TalkToBandit(GameRunner g)
        {
            Npc bandit = NewGameSteps.Npc(g, "BattleBandit");
            g.Get<Player>("player").pos = new Vector2(656, 232);
            yield return ReadyToTalk(g);
            yield return g.WaitUntil(() => NewGameSteps.CanTalkTo(g, bandit), "the bandit beside the hero", 200);
            yield return g.Press(Keys.Space);
        }

        static IEnumerable ToBanditChoice(GameRunner g)
        {
            Npc bandit = NewGameSteps.Npc(g, "BattleBandit");

            // First talk: "Wanna Battle"; its handler moves him on.
            yield return TalkToBandit(g);
            Scene scene = g.Get<Scene>("scene");
            Assert.Equal("Wanna Battle", scene.handle);
            Assert.True(scene.on);
            Vector2 standing = bandit.pos;
            yield return g.Wait(10);
            Assert.Equal(standing, bandit.pos); // he stops walking while he talks
            yield return g.Press(Keys.Space);
            Assert.False(scene.on);
            Assert.Equal(1, bandit.scenePlace);

            // Second talk: "Lets Battle", which ends in the "Bandit Battle" choice.
            yield return TalkToBandit(g);
            scene = g.Get<Scene>("scene");
            Assert.Equal("Lets Battle", scene.handle);
            Assert.True(g.Get<Choice>("choice").on == false);
            yield return g.Press(Keys.Space);
            Choice choice = g.Get<Choice>("choice");
            Assert.Equal("Bandit Battle", choice.handle);
            Assert.True(choice.on);
            Assert.False(choice.end);
            Assert.Equal("Yes", choice.text_1[0]);
            Assert.Equal("No", choice.text_2[0]);
            Assert.Equal(1, choice.maxChoices);
            Assert.Equal(0, choice.currentChoice);
        }

        [Fact]
        public void The_bandit_asks_then_offers_a_battle_and_No_does_nothing()
        {
            GameRunner game = GameRunner.Run(Script, 4000);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToExplore(g);
                yield return ToBanditChoice(g);
                Choice choice = g.Get<Choice>("choice");
                Player player = g.Get<Player>("player");
                Vector2 at = player.pos;

                // Up/Down move the cursor between Yes and No and stop at the ends; the hero stays put.
                yield return g.Press(Keys.Down);
                Assert.Equal(1, choice.currentChoice);
                yield return g.Press(Keys.Down);
                Assert.Equal(1, choice.currentChoice);
                yield return g.Press(Keys.Up);
                Assert.Equal(0, choice.currentChoice);
                yield return g.Press(Keys.Up);
                Assert.Equal(0, choice.currentChoice);
                yield return g.Press(Keys.Down);
                Assert.Equal(at, player.pos);
                Assert.True(choice.on);

                // Space on No: the choice closes, no battle.
                yield return g.Press(Keys.Space);
                Assert.Same(choice, g.Get<Choice>("choice"));
                Assert.True(choice.end);
                Assert.Equal(1, choice.choiceMade);
                Assert.False(choice.on);
                for (int i = 0; i < 120; i++)
                {
                    Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                    yield return null;
                }
                Assert.Empty(g.Get<Map>("map").enemies);
                Assert.False(g.Get<Scene>("scene").on);
                Assert.Equal("Lonely Night", g.Get<TEA.Sound>("sound").bgm.Name);

                // The hero walks again.
                yield return g.Hold(Keys.Down, 10);
                Assert.NotEqual(at, player.pos);
            }
        }

        [Fact]
        public void Yes_to_the_bandit_starts_a_battle_against_dream_wolves()
        {
            GameRunner game = GameRunner.Run(Script, 4000);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToExplore(g);
                yield return ToBanditChoice(g);
                Choice choice = g.Get<Choice>("choice");

                yield return g.Press(Keys.Down);
                yield return g.Press(Keys.Up);
                Assert.Equal(0, choice.currentChoice);
                yield return g.Press(Keys.Space, 0);
                Assert.Equal(0, choice.choiceMade);
                Assert.False(choice.on);

                // LoadBattle(false): battle music, one or two Dream Wolves, a white fade, then the Battle state.
                Map map = g.Get<Map>("map");
                Assert.InRange(map.enemies.Count, 1, 2);
                Assert.All(map.enemies, e => Assert.Equal("Dream Wolf", e.name));
                Assert.False(Main.battleNonEscapable);
                Assert.Equal("It Comes", g.Get<TEA.Sound>("sound").bgm.Name);
                Assert.Equal("Lonely Night", g.lastSound);
                Assert.Equal(Main.CurrentState.Transition, Main.currentState);
                Assert.Equal(Main.CurrentState.Battle, g.lastState);
                yield return g.WaitFor(Main.CurrentState.Battle, 120);
                Assert.All(map.enemies, e => Assert.NotNull(e.tex));
            }
        }
    }
}
