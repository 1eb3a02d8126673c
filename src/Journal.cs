/*
 * Draws the journal screens: a four-by-five grid of collectible page slots read from
 * gamedata.collectibles, and the word-wrapped text of a collected page. Draw is the entry point.
 * It stores the caller's SpriteBatch in spritebatch, which the private drawing methods use, so
 * they only work once Draw has run. Page text is split into lines once and cached in parsedText,
 * and lastpage records which text the cache holds; DrawLargeText shares that cache under the
 * marker 21. LoadContent must run before any drawing, because it loads the textures and fills the
 * cache with empty strings.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Labyrinth
{
    public class Journal
    {
        SpriteBatch spritebatch;
        SpriteFont font;
        GameData gamedata;
        Texture2D border, borderflowers, challengeBack, particle, frame, framefocus;
        /// <summary>
        /// Ten cached lines of wrapped text. Empty entries are skipped when drawing, so unused
        /// slots hold "" rather than null.
        /// </summary>
        String[] parsedText;

        /// <summary>
        /// Page number whose text is in parsedText: 1 to 20 for journal pages, 21 after
        /// DrawLargeText, and -1 before anything is wrapped, so the first request always wraps.
        /// </summary>
        int lastpage;

        /// <summary>
        /// Only keeps the font and game data; the textures and the text cache are set up in
        /// LoadContent.
        /// </summary>
        public Journal(ref SpriteFont sf, ref GameData gd)
        {
            font = sf;
            gamedata = gd;
        }

        public void LoadContent(ContentManager Content)
        {
            border = Content.Load<Texture2D>("2D\\menu\\border");
            borderflowers = Content.Load<Texture2D>("2D\\menu\\borderflowers");
            challengeBack = Content.Load<Texture2D>("2D\\menu\\challengeBack");
            particle = Content.Load<Texture2D>("2D\\menu\\particle1");
            // The highlighted slot uses the "frame" texture and an ordinary slot uses "frameoff".
            framefocus = Content.Load<Texture2D>("2D\\menu\\frame");
            frame = Content.Load<Texture2D>("2D\\menu\\frameoff");
            // Starting every slot as "" lets the drawing loops test Length without a null check.
            parsedText = new String[10];
            for (int i = 0; i < parsedText.Length; i++)
            {
                parsedText[i] = "";
            }
            lastpage = -1;
        }

        /// <summary>
        /// Draws the 20 slots as four columns (j) by five rows (i), with slot index j + 4 * i, so
        /// column 2 of row 1 is slot 6, labelled Page 7. With fade below 1 the grid slides in and
        /// fades up, with no labels or highlight. At fade 1 or more it draws labels and highlights
        /// the slot at column choice, row selected.
        /// </summary>
        private void DrawCollectibles(float fade, GameTime gameTime, int choice, int selected, bool drawBack)
        {
            if (fade < 1)
            {
                // The slide offset shrinks as fade rises: at fade 0.5 drop is 30, so the grid sits
                // 30 pixels low and the border 45; at fade 0 they sit 60 and 90 pixels low.
                int drop = (int)(60f * (1f - fade));
                if (drawBack)
                {
                    spritebatch.Draw(border, new Vector2(664, 470 + 1.5f * drop), new Color(1f, 1f, 1f, fade));
                    // The flowers appear only after half fade and go from clear to opaque over the
                    // second half: fade 0.75 gives alpha 0.5.
                    if (fade >= 0.5f)
                    {
                        spritebatch.Draw(borderflowers, new Vector2(664, 470 + 1.5f * drop), new Color(1f, 1f, 1f, 2 * (fade - 0.5f)));
                    }
                    spritebatch.Draw(challengeBack, new Vector2(220, 70 + drop), new Color(1f, 1f, 1f, fade));
                }
                for (int j = 0; j < 4; j++)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // A collected slot gets two particle sprites and a plain frame; a missing
                        // one gets only a warm-tinted frame at 0.8 of the current fade.
                        if (gamedata.collectibles[j + 4 * i])
                        {
                            spritebatch.Draw(particle, new Vector2(300 + (j * 168), 130 + 80 * i + drop), new Color(0.5f, 0.5f, 0.5f, fade));
                            spritebatch.Draw(particle, new Vector2(476 + (j * 168), 130 + 80 * i + drop), new Color(0.5f, 0.5f, 0.5f, fade));
                            spritebatch.Draw(frame, new Vector2(304 + (j * 168), 100 + 80 * i + drop), new Color(1f, 1f, 1f, fade));
                        }
                        else
                        {
                            spritebatch.Draw(frame, new Vector2(304 + (j * 168), 100 + 80 * i + drop), new Color(1f, 0.8f, 0.6f, 0.8f * fade));
                        }
                    }
                }
            }
            else
            {
                if (drawBack)
                {
                    spritebatch.Draw(borderflowers, new Vector2(664, 470), Color.White);
                    spritebatch.Draw(challengeBack, new Vector2(220, 70), Color.White);
                }
                for (int j = 0; j < 4; j++)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // The highlighted slot uses the focus frame and a white label; a missing
                        // page shows ??? instead of its number.
                        if (selected == i && choice == j)
                        {
                            if (gamedata.collectibles[j + 4 * i])
                            {
                                spritebatch.Draw(particle, new Vector2(300 + (j * 168), 130 + 80 * i), Color.White);
                                spritebatch.Draw(particle, new Vector2(476 + (j * 168), 130 + 80 * i), Color.White);
                                spritebatch.Draw(framefocus, new Vector2(304 + (j * 168), 100 + 80 * i), Color.White);
                                // The label number is the slot index plus one, so slots 0 to 19
                                // read Page 1 to Page 20.
                                spritebatch.DrawString(font, "Page " + (1 + j + 4 * i), new Vector2(318 + (j * 168), 110 + 80 * i), Color.White);
                            }
                            else
                            {
                                spritebatch.Draw(framefocus, new Vector2(304 + (j * 168), 100 + 80 * i), new Color(1f, 0.8f, 0.6f, 0.8f));
                                spritebatch.DrawString(font, "???", new Vector2(318 + (j * 168), 110 + 80 * i), Color.White);
                            }
                        }
                        else
                        {
                            // Every other slot draws its label in black over the ordinary frame,
                            // with grey particles for a collected page.
                            if (gamedata.collectibles[j + 4 * i])
                            {
                                spritebatch.Draw(particle, new Vector2(300 + (j * 168), 130 + 80 * i), Color.Gray);
                                spritebatch.Draw(particle, new Vector2(476 + (j * 168), 130 + 80 * i), Color.Gray);
                                spritebatch.Draw(frame, new Vector2(304 + (j * 168), 100 + 80 * i), Color.White);
                                spritebatch.DrawString(font, "Page " + (1 + j + 4 * i), new Vector2(318 + (j * 168), 110 + 80 * i), Color.Black);
                            }
                            else
                            {
                                spritebatch.Draw(frame, new Vector2(304 + (j * 168), 100 + 80 * i), new Color(1f, 0.8f, 0.6f, 0.8f));
                                spritebatch.DrawString(font, "???", new Vector2(318 + (j * 168), 110 + 80 * i), Color.Black);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text of pages 1 to 20. Any other number gives an empty string, which wraps
        /// to one empty line and draws nothing.
        /// </summary>
        private string getJournalText(int page)
        {
            string str = "";
            switch (page)
            {
                case (1):
                    str = "A journal. A small book, with a dull blue cover. Empty, waiting to be filled with words. She does not want to use a journal. She has nothing interesting to say, but Uncle is making Her. He says it will improve Her intellect and focus. But She knows he just wants Her out of the way, kept away from Her gardens and the Tower.";
                    break;
                case (2):
                    str = "These walls are as bars. Time passes this place by. She finds nothing of interest here except the gardens. Dank and lifeless they were until She came. She raised them and worked them into the wonders they now are. Through heat, locust, and thorn she toiled. What can compare with the beauty of Her plants?";
                    break;
                case (3):
                    str = "It sits at the back of the mansion, Her garden. When She arrived Uncle had let it get small and wilted. He cares not for the plants or the flowers. Only money can catch his interest. But when She began to work the garden, he saw a way to get rid of Her. She is content. He can have his money, and She can have Her flowers.";
                    break;
                case (4):
                    str = "She wonders about the Tower. She sees it every day from Her window. It sits far behind the house, behind the old hedge labyrinth. Black as the night sky, it simply points towards the clouds. Uncle gets angry with Her whenever She asks about it. She does not think he knows much about it, but he still won't let any of his workers go near it. She wonders what lives at the Tower.";
                    break;
                case (5):
                    str = "She has a story to tell today. Uncle had visitors over, and She was forced to smile and entertain them. Uncle knows Her intelligence, and uses Her to ferret out information. She hates all the fake smiles. She hates all the fake faces. She hates all the fake people. She counts down the seconds until She is excused. She just wants to get back to Her garden.";
                    break;
                case (6):
                    str = "Uncle discussed a business venture over dinner tonight. Mother was lost, but not She. Her uncle does believe Her to have more wits than average, but thinks She is only a girl. Her aunt was professed to be intelligent. Aunt Amelia so impressed Her mother that her name was passed on. All say Aunt Amelia was clever and perceptive. She tries to live up to Her aunts name.";
                    break;
                case (7):
                    str = "The days pass without end in this abyss. Even Her flowers are subject to torment. Today She went outside to find a rabbit eating them and destroying them. It ran away as soon as She saw it, and She could not run fast enough to catch it. She wanted to kill it! Must everything beautiful in this place get destroyed? She will have to be ready for it next time.";
                    break;
                case (8):
                    str = "She wants to leave this hell of a home! Her Uncle called Her down in front of the guest today. He said She was a useless pity case. Did anyone speak up for Her? No, not even Her mother. Why did you bring Her here, Mother? We did not need Uncle or his money. Now She cannot escape. Daddy, where are You?";
                    break;
                case (9):
                    str = "She can hear the rain pattering on her window. She cannot work in the garden, but neither can She sit and do nothing. She cannot stop thinking about Her Father. I miss my Father. Daddy, where did You go? What really happened those years ago when You never returned? They told Her wolves killed you, but She knows they never found Your body. Will You ever come back to Her?";
                    break;
                case (10):
                    str = "She has not touched this journal for a month. She has not cared. The shadows are the sole thing that change in this place. Sad it is, when a bird is the only thing that is unique. A raven appeared in Her garden, feathers black as darkest night. Strangely, it was not afraid of Her. It merely sat and watched Her work before it flew away. It is free, not confined in this prison as She.";
                    break;
                case (11):
                    str = "She heard yelling earlier and went to investigate. Her uncle was yelling at some of the men who work for him. She will credit Her uncle in skill with business, but he has made more enemies than he knows. Someday his enemies will tire of their situation. They will overcome their fear and strike back. She is afraid of that day.";
                    break;
                case (12):
                    str = "She is curious. The raven came back to Her garden today, but unlike other creatures it has not hurt anything yet. It always sits on the same branch and studies Her. When anyone else comes out it flies away, but it stays for Her. It does not leave Her. She wonders why it stays, but She sees no reason to scare it away either.";
                    break;
                case (13):
                    str = "She heard more yelling today, and crept close enough to watch, unseen. Uncle and his men were yelling at each other again. He finally ordered his guards throw them out. He is a fool. He did not even listen to what they had to say. Does he not know that even the tiniest weed can spread through the whole garden? They will be back, and they will be angry. She needs to escape soon. Perhaps to the Black Tower.";
                    break;
                case (14):
                    str = "Her mind has been troubled lately about Her aunt Amelia. She barely remembers her. Where did she go? Did she die? Mother said she was eccentric, always talking to thin air or making notes. She would leave for months at a time and never tell anyone. No one thought it strange when she left again. Did she go to the Tower? What did she know? No one would miss Her if She left. Maybe She should just leave and go after Her aunt Amelia.";
                    break;
                case (15):
                    str = "The Raven has been coming for weeks now, and She accepts its presence now. It is always waiting when She comes outside, sitting on the branch. It never calls, never eats anything, never breaks anything. The Raven merely watches Her. There is nothing in the Ravens stare, no sadness, no anger, no hate, no malice, just patience. The Ravens eyes are waiting.";
                    break;
                case (16):
                    str = "Her mother came to talk to her today, though She knows Her uncle made her do it. Mother said She spent too much time in the garden. She is too judgmental. She does not talk to people enough. Mother said She was running away from her troubles. Of course She is! She does not care about how many horses or money one has! She cares about intelligence and things that last. If only there was one She could truly talk with, but there is no one. She cares not for these passing fools.";
                    break;
                case (17):
                    str = "She feels... satisfied. The rabbit that had been harassing Her garden is dead. She saw it in the flowers today, but before She could catch it the Raven flew down and killed it. He crushed its neck with his talons in a second. He just watched me for a moment before flying back to His perch. She thought She would feel sadness or disgust with the rabbit, but She does not. I... feel satisfied. It will not bother Her or Her garden anymore.";
                    break;
                case 18:
                    str = "She can barely write. My head hurts. Uncle beat Her with the fire stoker today. She found a servant trying to shoot the Raven. I was furious. I tackled him. I beat him with a rock until he stopped trying struggling. Uncle was furious. He would not even let Her explain. He does not care about Her. He just wants to hurt Her and beat Her. He has wanted to kill Her since She came here, but I will not let him. He will get what he deserves very soon. And the Raven and I will be free to run away to the Tower.";
                    break;
                case 19:
                    str = "My uncle whips me with his belt every day. It matters not. The pain is trivial and passing. Every lash he inflicts is a hundred more he will receive. When I laugh he just strikes harder. He dug his own grave, and I will bury him in it. The Raven sits on my window sill when I am not allowed out. He is the only one who understands me. I see it in his eyes. The Raven is my one true friend, and together we will destroy my uncle and his men.";
                    break;
                case 20:
                    str = "No beating today. My mother told me I need to stay in my room all day instead. She said something about my uncle angering some locals, but I do not care. I must go outside today. I am not sure why, but I know I need to. I must see the Raven. I have a... a feeling about today. Something is going to happen. Something is finally going to happen...";
                    break;
            }
            return str;
        }

        /// <summary>
        /// Shows the page at column choice, row selected, numbered choice + selected * 4 + 1 to
        /// match the grid label. Wrapping runs only when that number differs from lastpage, so a
        /// page is split once and then redrawn from the cache each frame.
        /// </summary>
        private void DrawCollectible(int choice, int selected, int limit)
        {
            if (lastpage != choice + selected * 4 + 1)
            {
                lastpage = choice + selected * 4 + 1;
                string str = getJournalText(lastpage);

                // j is the start of the current line and n the last index of the text. While more
                // than limit characters remain, n is set limit past j and moved back to the
                // nearest space before it. The line takes j up to but not including that space,
                // and the next line starts at it. With limit 65 and 150 characters: n goes to 65
                // and steps back to a space at, say, 60, giving characters 0 to 59. j becomes 60
                // and 89 remain, so n goes to 125 and back to a space at, say, 120. Then 29 remain
                // and the last line is 120 to 149.
                int j = 0, n = str.Length - 1, i = 0;
                while (n - j > limit)
                {
                    n = j + limit;
                    do
                    {
                        // The decrement comes before the test, so a space exactly at j + limit is
                        // not used. Each window needs a space before its end for the loop to stop
                        // there.
                        n--;
                    } while (str[n] != ' ');
                    // The line excludes the space, which then begins the next line.
                    parsedText[i] = str.Substring(j, n - j);
                    i++;
                    j = n;
                    n = str.Length - 1;
                }
                // The remainder, up to and including the last character. Empty text gives n = -1
                // and j = 0, so this becomes an empty string.
                parsedText[i] = str.Substring(j, n - j + 1);
                i++;
                // Slots after the last line are cleared, so leftover lines from a longer page are
                // not drawn.
                for (; i < parsedText.Length; i++)
                {
                    parsedText[i] = "";
                }
            }

            for (int i = 0; i < parsedText.Length; i++)
            {
                if (parsedText[i].Length != 0)
                {
                    spritebatch.DrawString(font, parsedText[i], new Vector2(170, 110 + 50 * i), Color.Black);
                }
            }

        }

        /// <summary>
        /// Wraps any string at 65 characters into the same cache and draws it with the given
        /// SpriteBatch, so it does not depend on Draw having set spritebatch.
        /// </summary>
        public void DrawLargeText(String str, SpriteBatch sb)
        {
            // The cache is marked with 21, outside the journal's pages 1 to 20, so the next
            // journal page rewraps. While lastpage stays 21, the lines already cached are drawn
            // whatever string is passed.
            if (lastpage != 21)
            {
                lastpage = 21;
                int limit = 65;
                int j = 0, n = str.Length - 1, i = 0;
                while (n - j > limit)
                {
                    n = j + limit;
                    do
                    {
                        n--;
                    } while (str[n] != ' ');
                    parsedText[i] = str.Substring(j, n - j);
                    i++;
                    j = n;
                    n = str.Length - 1;
                }
                parsedText[i] = str.Substring(j, n - j + 1);
                i++;
                for (; i < parsedText.Length; i++)
                {
                    parsedText[i] = "";
                }
            }
            for (int i = 0; i < parsedText.Length; i++)
            {
                if (parsedText[i].Length != 0)
                {
                    sb.DrawString(font, parsedText[i], new Vector2(170, 110 + 50 * i), Color.Black);
                }
            }
        }

        /// <summary>
        /// Mode 6 draws the grid. Mode 7 shows the selected page's text if that page is collected,
        /// and falls back to the grid otherwise. Any other mode draws nothing.
        /// </summary>
        public void Draw(int choice, int selected, float fade, ref GameTime gameTime, int mode, ref SpriteBatch sb, bool drawBack)
        {
            spritebatch = sb;
            if (mode == 6)
            {
                DrawCollectibles(fade, gameTime, choice, selected, drawBack);
            }
            else if (mode == 7)
            {
                // This is the same slot index as the grid's j + 4 * i, with choice as the column
                // and selected as the row.
                if (gamedata.collectibles[choice + selected * 4])
                {
                    // Lines may run to 68 characters when the backdrop is drawn, and 65 otherwise.
                    DrawCollectible(choice, selected, drawBack ? 68 : 65);
                }
                else
                {
                    DrawCollectibles(fade, gameTime, choice, selected, drawBack);
                    mode = 6;
                }
            }
        }
    }
}
