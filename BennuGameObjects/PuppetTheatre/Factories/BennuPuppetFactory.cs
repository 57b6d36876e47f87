#region File Description
//-----------------------------------------------------------------------------
// BennuPuppetFactory.cs
//
// Xna Puppet Theatre
//-----------------------------------------------------------------------------
#endregion 

#region Using Statements

using Microsoft.Xna.Framework;

using BennuGameObjects.PuppetTheatre.Modifiers;
using FarseerGames.FarseerXNAGame.Scene;
#endregion

namespace BennuGameObjects.PuppetTheatre.Factories
{
    /// <summary>
    /// Builds the Bennu puppet and drives its motions
    /// </summary>
    public class BennuPuppetFactory : PuppetFactory
    {
        #region Segments

        /// <summary>
        /// Keys under which segments are stored in Puppet.PuppetSegments. Every motion method below
        /// finds its segments by these same strings, so changing a value changes which segment
        /// those methods reach.
        /// </summary>
        public const string SEGMENT_HEAD = "Head";
        public const string SEGMENT_HEAD_2 = "Head2";
        public const string SEGMENT_TORSO = "Torso";
        public const string SEGMENT_WING = "Wing";
        public const string SEGMENT_LEFT_LEG = "LeftLeg";
        public const string SEGMENT_RIGHT_LEG = "RightLeg";

        #endregion

        #region Creation

        /// <summary>
        /// Creates the head segment and stores it in puppet.PuppetSegments under segmentKey before
        /// any texture is added, then returns it. The order of the Add calls fixes the texture
        /// indices: 0 eyebrow, 1 eye, 2 beak, 3 head. CreatePuppet appends the crown as index 4.
        /// StartTalking and StartExploding reach textures by these indices, so inserting or
        /// reordering textures here changes what those methods move.
        /// </summary>
        public PuppetSegment CreateHeadSegment(SceneManager sceneManager, Puppet puppet, string segmentKey)
        {
            PuppetSegment puppetHead = new PuppetSegment(sceneManager, puppet, new Vector2(-73, -12), new Vector2(54, 141));
            puppet.PuppetSegments[segmentKey] = puppetHead;

            PuppetTexture texture = new PuppetTexture(sceneManager, puppetHead, new Vector2(117, 23), Vector2.Zero, "Content\\Textures\\Puppets\\Bennu\\Eyebrow");
            texture.SortDepth = .1f;
            puppetHead.PuppetTextures.Add(texture);

            texture = new PuppetTexture(sceneManager, puppetHead, new Vector2(121, 29), Vector2.Zero, "Content\\Textures\\Puppets\\Bennu\\Eye");
            texture.SortDepth = .2f;
            puppetHead.PuppetTextures.Add(texture);

            // The beak is a WiredPuppetTexture that ends up at index 2, which is the texture
            // StartTalking and StopTalking work on.
            texture = new WiredPuppetTexture(sceneManager, puppetHead,
                                             new Vector2(131, 39), Vector2.Zero,
                                             "Content\\Textures\\Puppets\\Bennu\\Beak",
                                             new Vector2(35, 13), -30);
            texture.SortDepth = .2f;
            puppetHead.PuppetTextures.Add(texture);

            // Eyebrow (.1), eye and beak (.2 each) and head (.4) get separate depths, but the eye
            // and beak share a value, so depth alone does not order those two.
            texture = new PuppetTexture(sceneManager, puppetHead, Vector2.Zero, new Vector2(137, 99), "Content\\Textures\\Puppets\\Bennu\\Head");
            texture.SortDepth = .4f;
            puppetHead.PuppetTextures.Add(texture);

            return puppetHead;
        }

        /// <summary>
        /// Creates the bennu puppet
        /// </summary>
        private Puppet InitializePuppet(SceneManager sceneManager)
        {
            // CreatePuppet and CreateHeadPuppet both start from a puppet built with the same two
            // vectors, so both kinds of puppet begin in the same place.
            return new Puppet(sceneManager, new Vector2(0, 0), new Vector2(45, 190));
        }

        /// <summary>
        /// Builds a puppet with only the Head segment and textures 0 to 3. Every motion method
        /// except the head, talking, head-fall and move-away ones looks up the Torso, Wing or leg
        /// keys, or head texture 4. Those methods need a puppet from CreatePuppet.
        /// </summary>
        public Puppet CreateHeadPuppet(SceneManager sceneManager)
        {
            Puppet puppet = InitializePuppet(sceneManager);
            // CreateHeadSegment has already stored the segment under SEGMENT_HEAD, so this writes
            // the same object to the same key again.
            puppet.PuppetSegments[SEGMENT_HEAD] = this.CreateHeadSegment(sceneManager, puppet, SEGMENT_HEAD);
            return puppet;
        }

        /// <summary>
        /// Builds the full puppet with five segments: head, torso, wing, right leg and left leg.
        /// Each is stored under its SEGMENT_ constant. Each segment's textures are added in a fixed
        /// order, and the motion methods index them by that order, so the Add sequence here is part
        /// of the contract with the Motion region.
        /// </summary>
        public override Puppet CreatePuppet(SceneManager sceneManager)
        {
            Puppet puppet = InitializePuppet(sceneManager);
            PuppetSegment puppetHead = this.CreateHeadSegment(sceneManager, puppet, SEGMENT_HEAD);

            // The crown is appended after CreateHeadSegment's four textures, so it becomes head
            // texture index 4. It exists only on puppets built here, and StartExploding depends on
            // it.
            PuppetTexture texture = new PuppetTexture(sceneManager, puppetHead, new Vector2(69, -76), Vector2.Zero, "Content\\Textures\\Puppets\\Bennu\\Crown");
            texture.SortDepth = .2f;
            puppetHead.PuppetTextures.Add(texture);

            PuppetSegment puppetTorso = new PuppetSegment(sceneManager, puppet, new Vector2(-90, 103), new Vector2(50, 50));
            puppet.PuppetSegments[SEGMENT_TORSO] = puppetTorso;

            // The torso image is torso texture index 0. StartExploding's positionTail reads this
            // texture, not one of the tail pieces.
            texture = new PuppetTexture(sceneManager, puppetTorso, Vector2.Zero, Vector2.Zero, "Content\\Textures\\Puppets\\Bennu\\Torso");
            texture.SortDepth = .45f;
            puppetTorso.PuppetTextures.Add(texture);

            // Tail1 becomes torso texture index 1 and is the only wired tail piece. Tail2 to Tail5
            // follow as indices 2 to 5. Feather, resting and exploding motions address all five by
            // these indices.
            texture = new WiredPuppetTexture(sceneManager, puppetTorso,
                                                            new Vector2(-265, -20), new Vector2(291, 138), "Content\\Textures\\Puppets\\Bennu\\Tail1",
                                                            new Vector2(5, 5), 10);            
            // The tail depths step down from .44 to .40, one per piece, all just below the torso's
            // .45, which keeps a fixed order among the tail pieces and the torso.
            texture.SortDepth = .44f;
            puppetTorso.PuppetTextures.Add(texture);

            texture = new PuppetTexture(sceneManager, puppetTorso, new Vector2(-296, 101), new Vector2(320, 32), "Content\\Textures\\Puppets\\Bennu\\Tail2");
            texture.SortDepth = .43f;
            puppetTorso.PuppetTextures.Add(texture);

            texture = new PuppetTexture(sceneManager, puppetTorso, new Vector2(-281, 82), new Vector2(313, 45), "Content\\Textures\\Puppets\\Bennu\\Tail3");
            texture.SortDepth = .42f;
            puppetTorso.PuppetTextures.Add(texture);

            texture = new PuppetTexture(sceneManager, puppetTorso, new Vector2(-279, 120), new Vector2(310, 17), "Content\\Textures\\Puppets\\Bennu\\Tail4");
            texture.SortDepth = .41f;
            puppetTorso.PuppetTextures.Add(texture);

            texture = new PuppetTexture(sceneManager, puppetTorso, new Vector2(-293, 99), new Vector2(318, 35), "Content\\Textures\\Puppets\\Bennu\\Tail5");
            texture.SortDepth = .4f;
            puppetTorso.PuppetTextures.Add(texture);

            // The wing segment holds one wired texture, at index 0. StartExploding and
            // StopExploding reach it by that index.
            PuppetSegment puppetWing = new PuppetSegment(sceneManager, puppet, new Vector2(-65, 104), new Vector2(47, 134));
            puppet.PuppetSegments[SEGMENT_WING] = puppetWing;

            texture = new WiredPuppetTexture(sceneManager, puppetWing,
                                                            Vector2.Zero, Vector2.Zero, "Content\\Textures\\Puppets\\Bennu\\Wing",
                                                            new Vector2(4, 133), 2);
            texture.SortDepth = .35f;
            puppetWing.PuppetTextures.Add(texture);

            // Each leg segment also holds a single wired texture at index 0, which StartExploding
            // sends along its own path.
            PuppetSegment puppetRightLeg = new PuppetSegment(sceneManager, puppet, new Vector2(1, 232), new Vector2(11, 235));
            puppet.PuppetSegments[SEGMENT_RIGHT_LEG] = puppetRightLeg;

            texture = new WiredPuppetTexture(sceneManager, puppetRightLeg,
                                                            Vector2.Zero, Vector2.Zero, "Content\\Textures\\Puppets\\Bennu\\RightLeg",
                                                            new Vector2(58, 103), -45);
            texture.SortDepth = .5f;
            puppetRightLeg.PuppetTextures.Add(texture);

            PuppetSegment puppetLeftLeg = new PuppetSegment(sceneManager, puppet, new Vector2(-23, 231), new Vector2(0, 237));
            puppet.PuppetSegments[SEGMENT_LEFT_LEG] = puppetLeftLeg;

            texture = new WiredPuppetTexture(sceneManager, puppetLeftLeg,
                                                            Vector2.Zero, Vector2.Zero, "Content\\Textures\\Puppets\\Bennu\\LeftLeg",
                                                            new Vector2(63, 82), -35);
            texture.SortDepth = .6f;
            puppetLeftLeg.PuppetTextures.Add(texture);

            return puppet;
        }

        #endregion

        #region Motion

        /// <summary>
        /// Starts the level flight. It attaches a path to the whole puppet, a repeating swing to
        /// the wing, and rotation modifiers to both legs. Nothing is cleared first, so calling this
        /// while another motion is active adds these modifiers alongside the existing ones.
        /// </summary>
        public void StartFlightMotion(Puppet bennuPuppet)
        {
            // Path points are offsets from the puppet's position at call time, so the flight
            // starts wherever the puppet currently is. For example, a position of (100, 50) gives
            // a last point of (100+690, 50+312) = (790, 362).
            Vector2[] path = new Vector2[9];
            path[0] = bennuPuppet.Position;
            path[1] = bennuPuppet.Position + new Vector2(200, 180);
            path[2] = bennuPuppet.Position + new Vector2(250, 170);
            path[3] = bennuPuppet.Position + new Vector2(300, 185);
            path[4] = bennuPuppet.Position + new Vector2(350, 215);
            path[5] = bennuPuppet.Position + new Vector2(400, 195);
            path[6] = bennuPuppet.Position + new Vector2(450, 240);
            path[7] = bennuPuppet.Position + new Vector2(600, 275);
            path[8] = bennuPuppet.Position + new Vector2(690, 312);

            bennuPuppet.PuppetModifiers.Add(new PathModifier(path));            
            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetModifiers.Add(new RotationPuppetModifier(60, -15, 2.76f, true));

            // The legs are rotated before their modifiers are attached. Rotate runs on every call,
            // so starting flight twice applies it twice.
            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].Rotate(90);
            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].Rotate(90);
            // The right and left legs get different ranges (6/-6 and 5/-5). Only the right leg's
            // modifier is passed the trailing true.
            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Add(new RotationPuppetModifier(90, 6, -6,.2f, true));
            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Add(new RotationPuppetModifier(90, 5, -5,.2f));
        }

        /// <summary>
        /// Same setup as StartFlightMotion in the same order, but every path offset has a negative
        /// y. From (100, 50), for example, the last point is (450, -1295).
        /// </summary>
        public void StartUpwardsFlightMotion(Puppet bennuPuppet)
        {
            Vector2[] path = new Vector2[9];
            path[0] = bennuPuppet.Position;
            path[1] = bennuPuppet.Position + new Vector2(50, -250);
            path[2] = bennuPuppet.Position + new Vector2(90, -500);
            path[3] = bennuPuppet.Position + new Vector2(120, -570);
            path[4] = bennuPuppet.Position + new Vector2(150, -735);
            path[5] = bennuPuppet.Position + new Vector2(180, -775);
            path[6] = bennuPuppet.Position + new Vector2(220, -850);
            path[7] = bennuPuppet.Position + new Vector2(280, -1105);
            path[8] = bennuPuppet.Position + new Vector2(350, -1345);

            bennuPuppet.PuppetModifiers.Add(new PathModifier(path));
            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetModifiers.Add(new RotationPuppetModifier(60, -15, 2.76f, true));

            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].Rotate(90);
            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].Rotate(90);
            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Add(new RotationPuppetModifier(90, 6, -6, .2f, true));
            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Add(new RotationPuppetModifier(90, 5, -5, .2f));
        }

        /// <summary>
        /// Adds one RotationPuppetModifier, with the same arguments, to each tail texture at torso
        /// indices 1 to 5. The torso image at index 0 is left alone. Repeated calls stack more
        /// modifiers, because nothing is cleared here.
        /// </summary>
        public void StartFeathersMotion(Puppet bennuPuppet)
        {
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[1].PuppetModifiers.Add(new RotationPuppetModifier(15, -3.75f, .7f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[2].PuppetModifiers.Add(new RotationPuppetModifier(15, -3.75f, .7f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[3].PuppetModifiers.Add(new RotationPuppetModifier(15, -3.75f, .7f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[4].PuppetModifiers.Add(new RotationPuppetModifier(15, -3.75f, .7f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[5].PuppetModifiers.Add(new RotationPuppetModifier(15, -3.75f, .7f));
        }

        /// <summary>
        /// Adds one rotation modifier to the whole head segment. StopHeadMotion, StopHeadFall,
        /// StopResting and StopExploding all clear every head modifier, so any of them also ends
        /// this one.
        /// </summary>
        public void StartHeadMotion(Puppet bennuPuppet)
        {
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(new RotationPuppetModifier(3, -1, .12f, true));            
        }

        /// <summary>
        /// Clears the entire head modifier list, not just the modifier StartHeadMotion added. A
        /// resting swing or exploding path on the head is removed as well.
        /// </summary>
        public void StopHeadMotion(Puppet bennuPuppet)
        {
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Clear();
        }

        /// <summary>
        /// Clears the leg and wing modifier lists before adding the landing modifiers, which
        /// replaces the flight-time swings on those segments. The puppet-level path from a flight
        /// method is not touched, so it stays active.
        /// </summary>
        public void StartLandingMotion(Puppet bennuPuppet)
        {
            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Add(new RotationPuppetModifier(20, -20, 1, true));

            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Add(new RotationPuppetModifier(15, -15, 1.6f, true));

            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetModifiers.Add(new RotationPuppetModifier(45, 35, -35, 1.2f));

            // This puppet-level modifier is appended last, and StopLandingMotion removes the last
            // entry of this list. Anything added to bennuPuppet.PuppetModifiers after this call
            // would be removed in its place.
            bennuPuppet.PuppetModifiers.Add(new RotationPuppetModifier(0, 15, -15, .2f, true));
        }

        /// <summary>
        /// Clears the leg and wing lists completely and drops the newest puppet-level modifier. It
        /// must follow StartLandingMotion with no later puppet-level Add in between. On an empty
        /// list the index passed to RemoveAt is -1.
        /// </summary>
        public void StopLandingMotion(Puppet bennuPuppet)
        {
            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetModifiers.Clear();
            // If a flight path was added before landing started, it sits earlier in the list and
            // survives this removal.
            bennuPuppet.PuppetModifiers.RemoveAt(bennuPuppet.PuppetModifiers.Count - 1);
        }

        /// <summary>
        /// Clears tail textures 1 to 5 first, so feather modifiers from StartFeathersMotion are
        /// replaced rather than stacked. The wing and head modifiers are added without clearing, so
        /// a head motion that is already running keeps running alongside the resting one.
        /// </summary>
        public void StartResting(Puppet bennuPuppet)
        {
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[1].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[2].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[3].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[4].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[5].PuppetModifiers.Clear();

            // Each tail piece gets the same three-argument rotation. The torso image at index 0 is
            // still not animated.
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[1].PuppetModifiers.Add(new RotationPuppetModifier(90, -120, 1.2f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[2].PuppetModifiers.Add(new RotationPuppetModifier(90, -120, 1.2f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[3].PuppetModifiers.Add(new RotationPuppetModifier(90, -120, 1.2f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[4].PuppetModifiers.Add(new RotationPuppetModifier(90, -120, 1.2f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[5].PuppetModifiers.Add(new RotationPuppetModifier(90, -120, 1.2f));
            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetModifiers.Add(new RotationPuppetModifier(0, 35, -35, .6f));
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(new RotationPuppetModifier(0, 35, -35, .2f));
        }

        /// <summary>
        /// Clears tail textures 1 to 5 and the whole wing and head lists. Feather motion, head
        /// motion and any wing modifiers end together with the resting ones, so restart feather
        /// motion afterwards if it should continue.
        /// </summary>
        public void StopResting(Puppet bennuPuppet)
        {            
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[1].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[2].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[3].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[4].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[5].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Clear();
        }

        /// <summary>
        /// Head texture index 2 is the beak added by CreateHeadSegment, so this works on both full
        /// and head-only puppets. Each call adds another modifier to the beak's list.
        /// </summary>
        public void StartTalking(Puppet bennuPuppet)
        {
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetTextures[2].PuppetModifiers.Add(new RotationPuppetModifier(0, 15, 0, .8f));
        }
                
        /// <summary>
        /// Clears the beak's whole modifier list, so it removes every StartTalking modifier at
        /// once, however many were stacked.
        /// </summary>
        public void StopTalking(Puppet bennuPuppet)
        {            
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetTextures[2].PuppetModifiers.Clear();
        }
                
        /// <summary>
        /// Breaks the puppet apart by giving each piece its own short path plus a
        /// FixedRotationPuppetModifier. The pieces are the head segment, the crown, the torso
        /// image, the five tail pieces, the wing and both legs. Every path starts at the piece's
        /// current position and steps through fixed offsets. Because the crown at head index 4 is
        /// used, the puppet must come from CreatePuppet. StopExploding clears everything this adds.
        /// </summary>
        public void StartExploding(Puppet bennuPuppet)
        {
            // The head origin is shifted before the head position is read, so the head path starts
            // from the position sampled after this change.
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].Origin += new Vector2(50, 100);

            Vector2 positionHead = bennuPuppet.PuppetSegments[SEGMENT_HEAD].Position;
            // The head path has four points; every other piece here gets five. From a head at (0,
            // 0), the points run (0, 0), (30, -50), (35, 250), (40, 560).
            Vector2[] pathHead = new Vector2[] { positionHead, positionHead + new Vector2(30, -50), positionHead + new Vector2(35, 250), positionHead + new Vector2(40, 560) };
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(new PathModifier(pathHead, 6f));
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(new FixedRotationPuppetModifier(.4f, true));

            // Head texture 4 is the crown appended in CreatePuppet, although the variables call it
            // the eye.
            Vector2 positionEye = bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetTextures[4].Position;
            Vector2[] pathEye = new Vector2[] { positionEye, positionEye + new Vector2(20, -80), positionEye + new Vector2(130, -230), positionEye + new Vector2(245, -500), positionEye + new Vector2(2358, -740) };
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetTextures[4].PuppetModifiers.Add(new PathModifier(pathEye, 5f));
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetTextures[4].PuppetModifiers.Add(new FixedRotationPuppetModifier(.4f, true)); 
            
            // Torso texture 0 is the torso image itself; the tail pieces are indices 1 to 5 below.
            Vector2 positionTail = bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[0].Position;
            Vector2[] pathTail = new Vector2[] { positionTail, positionTail + new Vector2(20, 80), positionTail + new Vector2(30, 220), positionTail + new Vector2(45, 500), positionTail + new Vector2(2158, 740) };
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[0].PuppetModifiers.Add(new PathModifier(pathTail, 5f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[0].PuppetModifiers.Add(new FixedRotationPuppetModifier(.4f, true)); 
            
            // All five tail pieces share the same offsets, so they travel as a group that differs
            // only by starting point. Feather1 at (10, 20), for example, ends at (10-1042, 20+710)
            // = (-1032, 730).
            Vector2 positionFeather1 = bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[1].Position;
            Vector2[] pathFeather1 = new Vector2[] { positionFeather1, positionFeather1 + new Vector2(-30, -150), positionFeather1 + new Vector2(-35, 225), positionFeather1 + new Vector2(-40, 535), positionFeather1 + new Vector2(-1042, 710) };
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[1].PuppetModifiers.Add(new PathModifier(pathFeather1, 5f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[1].PuppetModifiers.Add(new FixedRotationPuppetModifier(.4f, true)); 
            
            Vector2 positionFeather2 = bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[2].Position;
            Vector2[] pathFeather2 = new Vector2[] { positionFeather2, positionFeather2 + new Vector2(-30, -150), positionFeather2 + new Vector2(-35, 225), positionFeather2 + new Vector2(-40, 535), positionFeather2 + new Vector2(-1042, 710) };
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[2].PuppetModifiers.Add(new PathModifier(pathFeather2, 5f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[2].PuppetModifiers.Add(new FixedRotationPuppetModifier(.4f, true));
            
            Vector2 positionFeather3 = bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[3].Position;
            Vector2[] pathFeather3 = new Vector2[] { positionFeather3, positionFeather3 + new Vector2(-30, -150), positionFeather3 + new Vector2(-35, 225), positionFeather3 + new Vector2(-40, 535), positionFeather3 + new Vector2(-1042, 710) };
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[3].PuppetModifiers.Add(new PathModifier(pathFeather3, 5f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[3].PuppetModifiers.Add(new FixedRotationPuppetModifier(.4f, true));
            
            Vector2 positionFeather4 = bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[4].Position;
            Vector2[] pathFeather4 = new Vector2[] { positionFeather4, positionFeather4 + new Vector2(-30, -150), positionFeather4 + new Vector2(-35, 225), positionFeather4 + new Vector2(-40, 535), positionFeather4 + new Vector2(-1042, 710) };
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[4].PuppetModifiers.Add(new PathModifier(pathFeather4, 5f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[4].PuppetModifiers.Add(new FixedRotationPuppetModifier(.4f, true));
            
            Vector2 positionFeather5 = bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[5].Position;
            Vector2[] pathFeather5 = new Vector2[] { positionFeather5, positionFeather5 + new Vector2(-30, -150), positionFeather5 + new Vector2(-35, 225), positionFeather5 + new Vector2(-40, 535), positionFeather5 + new Vector2(-1042, 710) };
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[5].PuppetModifiers.Add(new PathModifier(pathFeather5, 5f));
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[5].PuppetModifiers.Add(new FixedRotationPuppetModifier(.4f, true));
            
            // The wing and both leg textures use larger second arguments in
            // FixedRotationPuppetModifier (1.4, 2.4 and 2.6) than the .4 used elsewhere. Their
            // path modifiers get their own values too: 6, 4.2 and 4.6.
            Vector2 positionWing = bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetTextures[0].Position;
            Vector2[] pathWing = new Vector2[] { positionWing, positionWing + new Vector2(-12, -20), positionWing + new Vector2(-124, 330), positionWing + new Vector2(-236, 625), positionWing + new Vector2(-1341, 855) };
            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetTextures[0].PuppetModifiers.Add(new PathModifier(pathWing, 6f));
            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetTextures[0].PuppetModifiers.Add(new FixedRotationPuppetModifier(1.4f, true));
            
            Vector2 positionLeftLeg = bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetTextures[0].Position;
            Vector2[] pathLeftLeg = new Vector2[] { positionLeftLeg, positionLeftLeg + new Vector2(30, -20), positionLeftLeg + new Vector2(60, 230), positionLeftLeg + new Vector2(100, 425), positionLeftLeg + new Vector2(2130, 655) };
            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetTextures[0].PuppetModifiers.Add(new PathModifier(pathLeftLeg, 4.2f));
            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetTextures[0].PuppetModifiers.Add(new FixedRotationPuppetModifier(2.4f, true));
            
            Vector2 positionRightLeg = bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetTextures[0].Position;
            Vector2[] pathRightLeg = new Vector2[] { positionRightLeg, positionRightLeg + new Vector2(-1, -20), positionRightLeg + new Vector2(-3, 230), positionRightLeg + new Vector2(-6, 425), positionRightLeg + new Vector2(-1300, 655) };
            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetTextures[0].PuppetModifiers.Add(new PathModifier(pathRightLeg, 4.6f));
            // Unlike every other FixedRotationPuppetModifier in this method, the right leg's is
            // built without the trailing true.
            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetTextures[0].PuppetModifiers.Add(new FixedRotationPuppetModifier(2.6f));

        }

        /// <summary>
        /// Clears every head-segment modifier, which removes the head path and fixed rotation from
        /// StartExploding and any MoveHeadAway path. The crown and the other pieces keep moving
        /// until StopExploding.
        /// </summary>
        public void StopHeadFall(Puppet bennuPuppet)
        {
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Clear();
        }

        /// <summary>
        /// Clears each modifier list StartExploding added to. The head's entire list is cleared
        /// too, so head motion, resting or MoveHeadAway modifiers on the head also end here.
        /// </summary>
        public void StopExploding(Puppet bennuPuppet)
        {
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetTextures[4].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[0].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[1].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[2].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[3].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[4].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_TORSO].PuppetTextures[5].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_WING].PuppetTextures[0].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_LEFT_LEG].PuppetTextures[0].PuppetModifiers.Clear();
            bennuPuppet.PuppetSegments[SEGMENT_RIGHT_LEG].PuppetTextures[0].PuppetModifiers.Clear();
        }
        
        /// <summary>
        /// Adds a two-point path that carries the head 1130 units along x from its current
        /// position: (200, 100) moves to (1330, 100). Nothing is cleared first, so any path left on
        /// the head from StartExploding stays in the list alongside this one until the head
        /// modifiers are cleared.
        /// </summary>
        public void MoveHeadAway(Puppet bennuPuppet)
        {
            Vector2[] pathMoveAway = new Vector2[2];
            pathMoveAway[0] = bennuPuppet.PuppetSegments[SEGMENT_HEAD].Position;
            pathMoveAway[1] = pathMoveAway[0] + new Vector2(1130, 0);
            bennuPuppet.PuppetSegments[SEGMENT_HEAD].PuppetModifiers.Add(new PathModifier(pathMoveAway, 6f));
        }

        #endregion
    }
}
