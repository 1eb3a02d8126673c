/*
 * Base class for a game level. It loads the shared shader effects and caches their parameter
 * handles. It holds the camera, sun, wind and shadow-map state, and gives level subclasses the
 * math helpers and draw routines they call. Most of its virtual hooks return neutral defaults
 * until a subclass overrides them. A frame is drawn in two passes over this shared state:
 * PrepareDrawShadow sets drawShadowMap and the light-depth techniques, then PrepareDrawWithShadow
 * clears the flag, binds shadowMap and resets the texture caches NID, BID and lastTileId. Many
 * methods use the fields of the shared free object as scratch space, so a value left there does
 * not survive the next helper or draw call.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using SkinnedModelWin;

namespace Labyrinth
{
    /// <summary>
    /// The virtual hooks below mostly return zero, false, Vector2.Zero or an empty string. A level
    /// only has to override the behaviour it actually has, and callers can treat those defaults as
    /// "nothing happened" or "no blockage".
    /// </summary>
    class World
    {
        #region Fields
        protected ContentManager content;
        public ObjectLoader ol;
        protected SoundManager soundmanager;
        protected GraphicsDeviceManager graphics;
        protected Random rand;
        /// <summary>
        /// Shared scratch holder. Methods here write its vectors, matrices, ints, floats and bools
        /// as temporaries. For example, drawTile's free.floata and drawWater's free.matrixc are
        /// overwritten by the next call that uses them, so never keep a result there across calls.
        /// </summary>
        protected Free free;

        //This is needed for a flaw in the XNA framework
        //When sharing an index buffer between different models, we need to track
        //the offset each model uses draw
        protected int baseVertex;

        //Stops redundant calls to Set____ 
        public int lastTileId;

        /// <summary>
        /// SaveCheckpoint copies this into savedtexttrack and LoadCheckpoint copies it back, so a
        /// checkpoint restores the hint progress as well.
        /// </summary>
        protected int hintstage;
        protected int savedtexttrack;
        /// <summary>
        /// Four Vector4 elements at byte offsets 0, 16, 32 and 48 give a 64-byte vertex, exactly
        /// one Matrix per instance. drawInstancedTile streams its Matrix array through this layout,
        /// and the shader receives each instance matrix as blend-weight usages 0 to 3.
        /// </summary>
        static VertexDeclaration instanceVertexDeclaration = new VertexDeclaration(
                                                                        new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
                                                                        new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
                                                                        new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
                                                                        new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3));

        /// <summary>
        /// Created on first use by drawInstancedTile and recreated whenever a larger instance count
        /// arrives. It is never shrunk, so its capacity is the largest count seen so far.
        /// </summary>
        DynamicVertexBuffer instanceVertexBuffer;

        /// <summary>
        /// The camera values are public and must be set by the caller before drawing.
        /// setOnceParameters reads the projection, PrepareDrawShadow reads the view, projection and
        /// view-projection, and fitTile reads cameraFrustum.
        /// </summary>
        public Matrix cameraProjectionMatrix;
        public Matrix cameraViewMatrix;
        public Matrix cameraViewProjection;
        public Vector3 cameraViewNormal;
        public BoundingFrustum cameraFrustum;
        /// <summary>
        /// Reused by fitTile for every visibility test instead of building a new box each time.
        /// </summary>
        private BoundingBox bbox;

        //textures
        protected Texture2D[] tileTex;
        /// <summary>
        /// Bound as the billboard texture for draw modes 1 and 2 in setTileTexture, whatever
        /// texture the tile part itself carries.
        /// </summary>
        protected Texture2D fullgrass;
        protected Texture2D waterBumpMap;

        /// <summary>
        /// Drawn as one stretched mesh by drawWater. watershift and watercolorShift are passed to
        /// the water shader as shift and colorShift; this class sets them to zero and does not
        /// change them.
        /// </summary>
        protected Model waterModel;
        protected float watershift;
        protected Vector3 watercolorShift;

        /// <summary>
        /// Filled on the first visible-pass call to drawCharModel from meshes 0 and 1 of that
        /// model. After that they are reused for every call, even if a different model is passed.
        /// </summary>
        protected Texture2D characterTex;
        protected Texture2D characterHair;

        //object positioning mesh
        protected int ox;
        protected int oy;

        /// <summary>
        /// Set in LoadContent. windDir is kept horizontal and normalized, and the three values feed
        /// particle drift, alpha-object sway and the water shader.
        /// </summary>
        protected Vector3 windDir;
        protected float windStr;
        protected float windSpeed;

        protected ParticleManager partman;

        //outdoor lighting
        public Vector3 sundir;
        public Vector3 suncolor;
        public Vector3 sunspec;
        public Vector3 ambient;
        public Vector3 diffuse;

        //lighting inside towers
        public Vector3 bbambient;

        /// <summary>
        /// Light-pass target of 2048 by 2048. shadowMap is the texture the visible pass samples; it
        /// is public and assigned outside this class before PrepareDrawWithShadow runs.
        /// </summary>
        public RenderTarget2D shadowRenderTarget;
        public Texture2D shadowMap;
        public Matrix lightViewProjection;
        /// <summary>
        /// Pass flag. PrepareDrawShadow sets it and PrepareDrawWithShadow clears it; the draw
        /// methods use it to skip texture binds, billboards and water during the light pass.
        /// </summary>
        public bool drawShadowMap;
        /// <summary>
        /// Light box size for CreateLightViewProjectionMatrix. The light eye sits shadowheight
        /// units back along the sun, the far plane is at shadowdepth, and the orthographic view is
        /// shadowwidth units square.
        /// </summary>
        protected int shadowheight;
        protected int shadowdepth;
        protected int shadowwidth;
        const int shadowMapWidthHeight = 2048;

        //how the game plays
        protected int difficultly;

        //Effects
        protected Effect alphaEffect;

        protected Effect skinnedEffect;

        protected Effect normalEffect;

        protected Effect billboardEffect;

        protected Effect waterEffect;

        //Alpha Effect variables
        protected EffectParameter ATexture;
        /// <summary>
        /// Parameter handles are fetched once by name in loadEffects so per-draw SetValue calls
        /// skip the string lookup. The water effect is the exception and is looked up by name at
        /// each use.
        /// </summary>
        protected EffectParameter AViewProj;
        protected EffectParameter ALightDirection;
        protected EffectParameter ALightColor;
        protected EffectParameter AAmbientColor;
        protected EffectParameter AWorld;
        protected EffectParameter AWindDir;
        protected EffectParameter AWindAmount;
        protected EffectParameter AFeelWind;
        protected EffectParameter AGlow;
        protected EffectParameter AFade;
        protected EffectParameter Aalphaclamp;
        protected EffectParameter ADrawShadowMap;
        protected EffectParameter AShadowMap;
        protected EffectParameter ALightViewProj;
        protected EffectParameter AShadowPower;

        protected EffectTechnique Anormal; 

        //Skin_Effect variables
        EffectParameter STexture; 
        EffectParameter SViewProj; 
        EffectParameter SLightDirection; 
        EffectParameter SLightColor; 
        EffectParameter SAmbientColor; 
        EffectParameter SBones;
        EffectParameter SDrawShadowMap;
        EffectParameter SShadowMap;
        EffectParameter SLightViewProj;
        protected EffectParameter SShadowPower;        

        //Normal Effect variables - can also do static geometry
        protected EffectParameter NTexture;
        protected EffectParameter NWorld;
        protected EffectParameter NBumpMap;
        protected EffectParameter NBumpSample;
        EffectParameter NView;
        EffectParameter NProjection;
        EffectParameter NLightColor;
        EffectParameter NAmbientColor;
        EffectParameter NLightPosition;
        EffectParameter NLightViewProj;
        public EffectParameter NLightViewProjX;
        EffectParameter NShadowMap;
        EffectTechnique NCreateShadowMap;
        EffectTechnique NDrawWithShadowMap;
        EffectTechnique NCreateShadowMapInst;
        EffectTechnique NDrawWithShadowMapInst;
        protected EffectParameter NShadowPower;
        public EffectParameter NWorldShadow;
        protected EffectParameter NClouds;
        protected EffectParameter NCloudrad;
        /// <summary>
        /// Which tileTex slot (0, 1 or 2) is currently bound to NTexture, or -1 for none.
        /// setTileTexture skips the bind when the slot already matches.
        /// </summary>
        protected int NID;

        //Billboard EffectParameters
        EffectParameter BTexture;
        EffectParameter BViewProj;
        EffectParameter BViewDirection;
        EffectParameter BWindTime;
        EffectParameter BLightDirection;
        EffectParameter BLightColor;
        EffectParameter BAmbientColor;
        EffectParameter BWorld;
        EffectParameter BBillboardWidth;
        EffectParameter BBillboardHeight;
        EffectParameter BWindAmount;
        EffectParameter BShadowMap;
        EffectParameter BLightViewProj;
        protected EffectParameter BShadowPower;
        public EffectParameter BWorldShadow;
        public EffectParameter BLightViewProjX;
        protected EffectParameter BAlphaTestDirection;

        protected EffectTechnique Bnormal;

        protected EffectTechnique Binstanced;

        /// <summary>
        /// Which texture slot is currently bound to BTexture: 3, 4 or 5 from setTileTexture, 0 from
        /// drawBillboardModel, or -1 for none. PrepareDrawWithShadow resets it.
        /// </summary>
        protected int BID;

        /// <summary>
        /// Incremented by drawTile on each non-instanced billboard draw. Nothing here resets them,
        /// so a caller that wants per-frame counts has to zero them.
        /// </summary>
        public int drawncount;
        public int vertCount;
        #endregion

        #region constructor
        /// <summary>
        /// Order matters here: content must be assigned before loadEffects and the texture loads,
        /// and graphics before the render target is created. loadEffects also sets NID and BID to
        /// -1 so the first tile draw binds its texture.
        /// </summary>
        public World(ref ContentManager cont, ref GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm)
        {
            content = cont;
            graphics = gdm;
            partman = new ParticleManager(ref cont);
            rand = new Random();
            free = fre;
            loadEffects();
            soundmanager = sm;
            ol = new ObjectLoader(cont, ref sm);
            bbox = new BoundingBox();

            // Seven slots for textures lifted from tile model parts. setTileTexture fills indices
            // 0 to 5 lazily, the first time each group is drawn.
            tileTex = new Texture2D[7];
            fullgrass = content.Load<Texture2D>("models/tiles/fullgrass");
            waterBumpMap = content.Load<Texture2D>("2D//waterbump");
            waterModel = content.Load<Model>("models/objects/water");

            watershift = 0;
            watercolorShift = Vector3.Zero;

            // Before normalizing, the vector has length sqrt(0.04 + 1 + 0.09) ≈ 1.063, so sundir ≈
            // (-0.188, -0.941, 0.282).
            sundir = new Vector3(-0.2f, -1, 0.3f); 
            sundir.Normalize();
            suncolor = new Vector3(1f, 1f, 0.95f);
            sunspec = new Vector3(1.0f, 1.0f, 0.96f);
            ambient = new Vector3(0.4f, 0.5f, 0.4f);
            diffuse = new Vector3(0.75f, 0.8f, 0.78f);

            bbambient = new Vector3(0.4f, 0.5f, 0.4f);

            difficultly = diff;

            drawShadowMap = false;
            // The format has two 16-bit channels, and the 24-bit depth buffer lets the light pass
            // depth-test while it renders into the target.
            shadowRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, shadowMapWidthHeight, shadowMapWidthHeight,false,SurfaceFormat.Rg32,DepthFormat.Depth24);
            shadowheight = 45;
            shadowdepth = 60;
            shadowwidth = 70;
        }
        #endregion

        #region methods

        /// <summary>
        /// Resets the object offset and the wind. windDir (1, 0, -0.3) normalizes to about (0.958,
        /// 0, -0.287); windStr scales sway and wave force, and windSpeed scales how fast the sway
        /// oscillates.
        /// </summary>
        public virtual void LoadContent()
        {
            ox = oy = 0;
            windStr = 0.2f;
            windSpeed = 0.4f;
            windDir = new Vector3(1, 0, -.3f);
            windDir.Normalize();
        }

        /// <summary>
        /// Loads the five effects and caches their parameters and techniques. Every string must
        /// match a name declared in the corresponding effect file, since the handles are used later
        /// without checks.
        /// </summary>
        private void loadEffects()
        {
            alphaEffect = content.Load<Effect>("AlphaDraw");
            skinnedEffect = content.Load<Effect>("SkinnedModel");
            normalEffect = content.Load<Effect>("DrawShadow");
            billboardEffect = content.Load<Effect>("models/tiles/Billboard");
            waterEffect = content.Load<Effect>("WaterDraw");           

            ATexture = alphaEffect.Parameters["Texture"]; 
            AViewProj = alphaEffect.Parameters["ViewProj"]; 
            ALightDirection = alphaEffect.Parameters["LightDirection"]; 
            ALightColor = alphaEffect.Parameters["LightColor"]; 
            AAmbientColor = alphaEffect.Parameters["AmbientColor"];
            AWorld = alphaEffect.Parameters["World"]; 
            AWindDir = alphaEffect.Parameters["windDir"]; 
            AWindAmount = alphaEffect.Parameters["windAmount"]; 
            AFeelWind = alphaEffect.Parameters["feelWind"]; 
            AGlow = alphaEffect.Parameters["glow"]; 
            AFade = alphaEffect.Parameters["fade"]; 
            Aalphaclamp = alphaEffect.Parameters["alphaclamp"]; 
            ADrawShadowMap = alphaEffect.Parameters["drawShadowMap"];
            AShadowMap = alphaEffect.Parameters["ShadowMap"];
            ALightViewProj = alphaEffect.Parameters["LightViewProj"]; 
            AShadowPower = alphaEffect.Parameters["ShadowPower"];
            Anormal = alphaEffect.Techniques["AlphaDrawing"]; 

            STexture = skinnedEffect.Parameters["Texture"]; 
            SViewProj = skinnedEffect.Parameters["ViewProj"]; 
            SLightDirection = skinnedEffect.Parameters["LightDirection"]; 
            SLightColor = skinnedEffect.Parameters["LightColor"]; 
            SAmbientColor = skinnedEffect.Parameters["AmbientColor"]; 
            SBones = skinnedEffect.Parameters["Bones"];
            SDrawShadowMap = skinnedEffect.Parameters["drawShadowMap"];
            SShadowMap = skinnedEffect.Parameters["ShadowMap"];
            SLightViewProj = skinnedEffect.Parameters["LightViewProj"];
            SShadowPower = skinnedEffect.Parameters["ShadowPower"];

            NTexture = normalEffect.Parameters["Texture"]; 
            NWorld = normalEffect.Parameters["World"]; 
            NBumpMap = normalEffect.Parameters["Bumpmap"]; 
            NBumpSample = normalEffect.Parameters["bumpsample"]; 
            NView = normalEffect.Parameters["View"]; 
            NProjection = normalEffect.Parameters["Projection"]; 
            NLightColor = normalEffect.Parameters["lightColor"]; 
            NAmbientColor = normalEffect.Parameters["AmbientColor"]; 
            NLightPosition = normalEffect.Parameters["LightPosition"];
            NLightViewProj = normalEffect.Parameters["LightViewProj"];
            NLightViewProjX = normalEffect.Parameters["LightViewProjExtend"];
            NShadowMap = normalEffect.Parameters["ShadowMap"];
            NCreateShadowMap = normalEffect.Techniques["CreateShadowMap"];
            NDrawWithShadowMap = normalEffect.Techniques["DrawWithShadowMap"];
            NCreateShadowMapInst = normalEffect.Techniques["CreateShadowMapInstanced"];
            NDrawWithShadowMapInst = normalEffect.Techniques["DrawWithShadowMapInstanced"];
            NShadowPower = normalEffect.Parameters["ShadowPower"];
            NWorldShadow = normalEffect.Parameters["WorldShadow"];
            NClouds = normalEffect.Parameters["clouds"];
            NCloudrad = normalEffect.Parameters["cloudrad"];
            // -1 means no tile texture is bound yet, so the first setTileTexture call always
            // binds.
            NID = -1;
            
            BTexture = billboardEffect.Parameters["Texture"]; 
            BViewProj = billboardEffect.Parameters["ViewProj"]; 
            BViewDirection = billboardEffect.Parameters["viewDirection"];
            BWindTime = billboardEffect.Parameters["WindTime"];
            BLightDirection = billboardEffect.Parameters["LightDirection"]; 
            BLightColor = billboardEffect.Parameters["LightColor"]; 
            BAmbientColor = billboardEffect.Parameters["AmbientColor"]; 
            BWorld = billboardEffect.Parameters["World"]; 
            BBillboardWidth = billboardEffect.Parameters["BillboardWidth"];
            BBillboardHeight = billboardEffect.Parameters["BillboardHeight"];
            BWindAmount = billboardEffect.Parameters["WindAmount"];
            BShadowMap = billboardEffect.Parameters["ShadowMap"];
            BLightViewProj = billboardEffect.Parameters["LightViewProj"];
            BShadowPower = billboardEffect.Parameters["ShadowPower"];
            BAlphaTestDirection = billboardEffect.Parameters["AlphaTestDirection"];
            BWorldShadow = billboardEffect.Parameters["WorldShadow"];
            BLightViewProjX = billboardEffect.Parameters["LightViewProjExtend"];

            Bnormal = billboardEffect.Techniques["Billboards"];
            Binstanced = billboardEffect.Techniques["InstancedBillboards"];
            BID = -1;
        }

        /// <summary>
        /// Pushes the values that stay fixed between frames: light direction and colours, shadow
        /// power 1, the projection matrix and the water textures. Call it after the camera
        /// projection and sun values are set, and again whenever they change; setShadowPower's
        /// value is overwritten back to 1 by this call.
        /// </summary>
        public void setOnceParameters()
        {
            // Y is flipped so the shaders get a vector toward the sun. With sundir ≈ (-0.188,
            // -0.941, 0.282) they receive (-0.188, 0.941, 0.282).
            Vector3 sundiradjust = new Vector3(sundir.X, -sundir.Y, sundir.Z);
            ALightDirection.SetValue(sundiradjust);
            ALightColor.SetValue(suncolor);
            AAmbientColor.SetValue(ambient);
            AShadowPower.SetValue(1);
            alphaEffect.CurrentTechnique = Anormal;

            
            SLightDirection.SetValue(sundiradjust);
            SLightColor.SetValue(suncolor);
            SAmbientColor.SetValue(ambient);
            SShadowPower.SetValue(1);

            NProjection.SetValue(cameraProjectionMatrix);
            NLightColor.SetValue(suncolor);
            // The normal effect takes a four-component ambient colour, so alpha 1 is appended.
            NAmbientColor.SetValue(new Vector4(ambient, 1));
            NShadowPower.SetValue(1);

            BLightDirection.SetValue(sundiradjust);
            BLightColor.SetValue(suncolor);
            BAmbientColor.SetValue(bbambient);
            BShadowPower.SetValue(1);
            
            // The water colour texture is taken from the water model's own imported effect, so the
            // model must carry a Texture parameter.
            waterEffect.Parameters["Texture"].SetValue(waterModel.Meshes[0].Effects[0].Parameters["Texture"].GetValueTexture2D());
            waterEffect.Parameters["xWaterBumpMap"].SetValue(waterBumpMap);
        }

        /// <summary>
        /// Hook for a level to keep references to the loaded tile objects and objects; the base
        /// does nothing.
        /// </summary>
        public virtual void linkLevel(ref Object[] tileobjects, ref Object[] objects)
        {
        }

        public virtual void SaveCheckpoint()
        {
            savedtexttrack = hintstage;
        }

        public virtual void LoadCheckpoint()
        {
            hintstage = savedtexttrack;
        }

        /// <summary>
        /// Collapses the tile id into its group with the same mapping as SimpleTileType, then
        /// reports whether the group differs from the last one seen and records it. For ids 3 then
        /// 5, both map to 2, so the second call returns false. The prepare calls set lastTileId to
        /// -1 so the first tile of a pass always returns true.
        /// </summary>
        protected bool newTileType(int tid)
        {
            // Groups: 2–5 become 2, 6–9 become 6, 11 becomes 10, 13 becomes 12, 26 becomes 25, 28
            // becomes 27, 30–33 become 30, and 35 becomes 34. Any other id is left as it is.
            if (tid >= 2 && tid < 6)
                tid = 2;
            else if (tid >= 6 && tid < 10)
                tid = 6;
            else if (tid == 11)
                tid = 10;
            else if (tid == 13)
                tid = 12;
            else if (tid == 26)
                tid = 25;
            else if (tid == 28)
                tid = 27;
            else if ((tid >= 30 && tid < 34))
                tid = 30;
            else if (tid == 35)
                tid = 34;

            if (tid != lastTileId)
            {
                lastTileId = tid;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same grouping as newTileType, without touching the cache. For example 8 returns 6 and 29
        /// returns 29.
        /// </summary>
        public int SimpleTileType(int tid)
        {
            if (tid >= 2 && tid < 6)
                tid = 2;
            else if (tid >= 6 && tid < 10)
                tid = 6;
            else if (tid == 11)
                tid = 10;
            else if (tid == 13)
                tid = 12;
            else if (tid == 26)
                tid = 25;
            else if (tid == 28)
                tid = 27;
            else if ((tid >= 30 && tid < 34))
                tid = 30;
            else if (tid == 35)
                tid = 34;

            return tid;
        }

        /// <summary>
        /// Hands the caller this world's ObjectLoader through the ref parameter.
        /// </summary>
        public void getOL(ref ObjectLoader objloader)
        {
            objloader = ol;
        }

        /// <summary>
        /// Inclusive on every edge. With x = 0 and width = 10, both px = 0 and px = 10 count as
        /// inside.
        /// </summary>
        protected bool inRect(int x, int y, int width, int height, float px, float py)
        {
            return px >= x && px <= x + width && py >= y && py <= y + height;
        }

        /// <summary>
        /// Bearing from p1 to p2 in the XZ plane with Z negated, mapped into [0, 2π), then the gap
        /// to angle folded into [0, π]. For p1 at the origin and p2 at Z = -1, the bearing is π/2.
        /// With angle 7π/4, the raw gap of 5π/4 folds to 3π/4. angle is expected to already lie in
        /// [0, 2π).
        /// </summary>
        protected float angleDiff(ref Vector3 p1, ref Vector3 p2, float angle)
        {
            float ret = (float)Math.Atan2(p1.Z - p2.Z, p2.X - p1.X);
            if (ret < 0)
                ret += 2 * (float)Math.PI;

            ret = Math.Abs(ret - angle);
            if (ret > Math.PI)
                ret = Math.Abs(ret - 2 * (float)Math.PI);

            return ret;
        }

        /// <summary>
        /// Horizontal distance in the XZ plane; height differences are ignored.
        /// </summary>
        public float distanceIgnoreY(ref Vector3 a, ref Vector3 b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Z - b.Z) * (a.Z - b.Z));
        }

        public float distanceIgnoreY(float xa, float za, float xb, float zb)
        {
            return (float)Math.Sqrt((xa - xb) * (xa - xb) + (za - zb) * (za - zb));
        }

        public float distance2D(float x1, float y1, float x2, float y2)
        {      
            return (float)Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }

        /// <summary>
        /// The lower limit is checked first, so if lowerlimit &gt; upperlimit a small value returns
        /// lowerlimit. For example clamp(15, 0, 10) returns 10.
        /// </summary>
        public int clamp(int value, int lowerlimit, int upperlimit)
        {
            if (value < lowerlimit)
                return lowerlimit;
            if (value > upperlimit)
                return upperlimit;

            return value;
        }

        /// <summary>
        /// Turns face by a fixed 0.015 radians per call toward the bearing of target from position,
        /// using the same Z-negated convention as angleDiff. With face 0.1 and the target at 0.5 it
        /// returns 0.115. With the target at 6.0 it returns 0.085, turning the short way through
        /// zero. There is no dead zone, so once aligned it keeps stepping by 0.015 either side.
        /// </summary>
        public float turnTowards(Vector3 target, Vector3 position, float face)
        {
            float pang = (float)Math.Atan2(position.Z - target.Z, target.X - position.X);
            if (pang < 0)
                pang += 2 * (float)Math.PI;

            //Update the player's angle
            float ang = 0;
            // Picks the shorter way round. A target more than pi behind face wraps and counts as
            // being to the left, one more than pi ahead as being to the right.
            if ((pang > face && pang < face + (float)Math.PI) || pang < face - (float)Math.PI)
            {
                ang = 0.015f;
            }
            else
            {
                ang = -0.015f;
            }
            // Wraps the result back into [0, 2π] so later comparisons against the bearing stay
            // valid.
            face += ang;
            if (face > 2 * Math.PI)
                face -= 2 * (float)Math.PI;
            if (face < 0)
                face += 2 * (float)Math.PI;
            return face;
        }

        /// <summary>
        /// Snaps face straight to the bearing when the raw difference exceeds 0.1 radians,
        /// otherwise leaves it alone. The difference is not wrapped, so face 6.25 against a bearing
        /// of 0.02 still snaps.
        /// </summary>
        public float pointAt(Vector3 target, Vector3 position, float face)
        {
            float ang = (float)Math.Atan2(position.Z - target.Z, target.X - position.X);
            if (ang < 0)
                ang += 2 * (float)Math.PI;
            if (Math.Abs(ang - face) > 0.1f)
                face = ang;
            return face;
        }

        /// <summary>
        /// Builds the light's view-projection for the shadow pass. The focus moves 0.3 × 70 = 21
        /// units ahead along the facing angle, where cos moves X and −sin moves Z. The eye sits 45
        /// units back up the sun ray and looks along sundir. The orthographic box is 70 by 70 and
        /// covers depths 0.1 to 60. With face = 0 the box centres 21 units further along X.
        /// </summary>
        public void CreateLightViewProjectionMatrix(Vector3 focuspoint, float face)
        {   
             focuspoint.X += 0.3f*shadowwidth * (float)Math.Cos(face);
             focuspoint.Z -= 0.3f*shadowwidth * (float)Math.Sin(face);

            free.vector3a = -sundir*shadowheight + focuspoint;
            free.vector3b = free.vector3a + sundir;
            
            free.vector3c=Vector3.Up;
            
            Matrix.CreateLookAt(ref free.vector3a, ref free.vector3b, ref free.vector3c, out free.matrixa);
            
			Matrix.CreateOrthographic(shadowwidth, shadowwidth, 0.1f, shadowdepth, out free.matrixb);
            // View times projection, in that order, gives the row-vector world-to-light-clip
            // transform stored for the prepare calls.
            Matrix.Multiply(ref free.matrixa, ref free.matrixb, out lightViewProjection);
        }

        /// <summary>
        /// Sets the same shadow strength on all five effects. setOnceParameters puts every one of
        /// them back to 1.
        /// </summary>
        public void setShadowPower(float sp)
        {
            AShadowPower.SetValue(sp);
            NShadowPower.SetValue(sp);
            SShadowPower.SetValue(sp);
            BShadowPower.SetValue(sp);
            waterEffect.Parameters["ShadowPower"].SetValue(sp);
        }

        public virtual float heightmap(float x, float y, float z)
        {
            // 0 means no blockage
            // 1 means perfect blockage
            // in between it lets you partially view objects
            return 0;
        }

        public virtual float cameraheightmap(float x, float y, float z)
        {
            // 0 means no blockage
            // 1 means perfect blockage
            // in between it lets you partially view objects
            return 0;
        }

        //returns requested positional adjustment
        public virtual Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
        {
            // Zero means no positional adjustment is requested.
            return Vector2.Zero;
        }

        public virtual Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
        {
            return Vector2.Zero;
        }

        /// <summary>
        /// False tells the caller nothing was interacted with.
        /// </summary>
        public virtual bool tryInteract(Vector3 position, float face)
        {
            return false;
        }

        public virtual bool tryInteract(string identifier)
        {
            return false;
        }

        public virtual void reload()
        {
        }

        /// <summary>
        /// Default tip shown when a level supplies none.
        /// </summary>
        public virtual string getTip() //called after map is loaded
        {
            return "Find the exit...";
        }

        public virtual Vector3 getFunSpot()
        {
            return Vector3.Zero;
        }

        public virtual void activateMap(ref Tile[][] map) //called after map is loaded
        {
        }

        /// <summary>
        /// Only ids 103 to 108 except 106, plus 17 and 18, shed leaves. Each call has a 1 in 60
        /// chance (rand.Next(60) == 0) of launching one particle 15 units above the object with
        /// spread 6. The rate therefore follows how often the object is drawn.
        /// </summary>
        public void makeTreeLeaves(ref Object ob)
        {
            if ((ob.id >= 103 && ob.id <= 108 && ob.id != 106) || ob.id == 17 || ob.id == 18)
            {
                if (rand.Next(60) == 0)
                    launchParticles(1, new Vector3(ob.position.X, ob.position.Y + 15, ob.position.Z), 6);
            }
        }

        /// <summary>
        /// The particle wrappers forward the current windDir, and for updates windStr, so particles
        /// drift with the same wind as foliage and water.
        /// </summary>
        public void launchParticles(int num, Vector3 position, float spread)
        {
            partman.launchParticles(num, position, spread, windDir);
        }

        public void launchParticles(int num, string address, Vector3 position, float randLimit)
        {
            partman.launchParticles(num, address, position, randLimit, windDir);
        }

        public void updateParticles(GameTime gameTime, Vector3 position)
        {
            partman.updateParticles(gameTime, position, windDir, windStr);
        }

        /// <summary>
        /// Hook for outdoor creatures, run before drawing; the base leaves the AI array untouched.
        /// </summary>
        public virtual void updateAI(ref AI[] ai, ref Vector3 lastspot) //called before drawing to deal with outdoor creatures
        {
        }

        //called before drawing to deal with events that may have overridden the players inputs
        public virtual void cutsceneUpdate(ref Vector3 lastspot, ref float face, ref int newaction, ref AI[] ai, GameTime gameTime, ref Vector3 cameraPos, ref Vector3 cameraLookat, ref double camang)
        {
        }

        /// <summary>
        /// False means no cutscene is active, so normal input handling proceeds.
        /// </summary>
        public virtual bool checkCutScene()
        {
            return false;
        }

        public virtual bool checkVictory()
        {
            return false;
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Binds a tile texture into ep for draw mode pid. Each texture group is read once from the
        /// first part drawn with it and cached in tileTex, so every tile in a group must use the
        /// same texture. NID and BID remember the bound slot so repeated tiles skip the SetValue.
        /// </summary>
        protected void setTileTexture(ref EffectParameter ep, int tid, int pid, ref ModelMeshPart part)
        {
            switch (pid)
            {
                case 0:
                    // Mode 0 groups: tile 0 uses slot 0, tiles 25–28, 34 and 35 use slot 1, and
                    // everything else uses slot 2.
                    if (tid == 0 && NID != 0)
                    {
                        if (tileTex[0] == null)
                        {
                            tileTex[0] = part.Effect.Parameters["Texture"].GetValueTexture2D();
                        }
                        ep.SetValue(tileTex[0]);
                        NID = 0;
                    }
                    else if (tid >= 25 && tid <= 28 || tid == 34 || tid == 35)
                    {
                        if (NID != 1)
                        {
                            if (tileTex[1] == null)
                            {
                                tileTex[1] = part.Effect.Parameters["Texture"].GetValueTexture2D();
                            }
                            ep.SetValue(tileTex[1]);
                            NID = 1;
                        }
                    }
                    else
                    {
                        // The tid != 0 test matters because tile 0 reaches this branch when slot 0
                        // is already bound. Without it, tile 0 would be given the slot 2 texture.
                        if (NID != 2 && tid != 0)
                        {
                            if (tileTex[2] == null)
                            {
                                tileTex[2] = part.Effect.Parameters["Texture"].GetValueTexture2D();
                            }
                            ep.SetValue(tileTex[2]);
                            NID = 2;
                        }
                    }
                    break;
                case 1:
                case 2:
                    // Modes 1 and 2 record slot 3 or 5 in BID but always bind fullgrass, so every
                    // grass billboard uses that one texture.
                    if (tid == 0 && BID != 3)
                    {
                        if (tileTex[3] == null)
                        {
                            tileTex[3] = part.Effect.Parameters["Texture"].GetValueTexture2D();
                        }
                        BID = 3;
                        ep.SetValue(fullgrass);
                    }
                    else if (tid != 0 && BID != 5)
                    {
                        if (tileTex[5] == null)
                        {
                            tileTex[5] = part.Effect.Parameters["Texture"].GetValueTexture2D();
                        }
                        BID = 5;
                        ep.SetValue(fullgrass);
                    }
                    break;
                case 3:
                case 4:
                    // Modes 3 and 4 only bind for tile 0. For other tiles BTexture keeps whatever
                    // was bound last.
                    if (tid == 0 && BID != 4)
                    {
                        if (tileTex[4] == null)
                        {
                            tileTex[4] = part.Effect.Parameters["Texture"].GetValueTexture2D();
                        }
                        BID = 4;
                        ep.SetValue(tileTex[4]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Empty text means no message; x, y and sec are left unchanged.
        /// </summary>
        public virtual string getText(ref int x, ref int y, ref int sec, Vector3 position)
        {
            return "";
        }

        /// <summary>
        /// Starts the light-depth pass: opaque blending, drawShadowMap set, and the shadow-creation
        /// technique selected. The camera matrices are only pushed here, so this must run each
        /// frame before PrepareDrawWithShadow, or the visible pass uses stale camera values.
        /// </summary>
        public void PrepareDrawShadow()
        { 
            graphics.GraphicsDevice.BlendState = BlendState.Opaque;  
            drawShadowMap = true;
            //set these for the drawing we're doing in this pass
            AViewProj.SetValue(cameraViewProjection);
            ADrawShadowMap.SetValue(drawShadowMap);
            ALightViewProj.SetValue(lightViewProjection);

            SViewProj.SetValue(cameraViewProjection);
            SDrawShadowMap.SetValue(drawShadowMap);
            SLightViewProj.SetValue(lightViewProjection);

            NView.SetValue(cameraViewMatrix);
            NProjection.SetValue(cameraProjectionMatrix);
            NLightViewProj.SetValue(lightViewProjection);

            normalEffect.CurrentTechnique = NCreateShadowMap;

            BViewProj.SetValue(cameraViewProjection);
            // M13, M23 and M33 form the third column of the view matrix, which is the camera's
            // backward axis in world space, opposite the look direction.
            BViewDirection.SetValue(new Vector3(cameraViewMatrix.M13, cameraViewMatrix.M23, cameraViewMatrix.M33));
            BLightViewProj.SetValue(lightViewProjection);

            // Forces newTileType to report a change on the first tile of this pass.
            lastTileId = -1;
        }

        /// <summary>
        /// Switches to the visible pass: alpha blending, drawShadowMap cleared, and shadowMap bound
        /// on every effect. Call it only after shadowMap holds the finished light pass. NID, BID
        /// and lastTileId go back to -1 because the light pass may have left other textures bound.
        /// </summary>
        public void PrepareDrawWithShadow(ref Vector3 playerPos)
        {
            graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            drawShadowMap = false;
            ADrawShadowMap.SetValue(false);
            AShadowMap.SetValue(shadowMap);

            SDrawShadowMap.SetValue(drawShadowMap);
            SShadowMap.SetValue(shadowMap);
            free.vector3c = new Vector3(-sundir.X*100+playerPos.X, -sundir.Y*100, -sundir.Z*100+playerPos.Z);
            NLightPosition.SetValue(free.vector3c);
            NShadowMap.SetValue(shadowMap);

            normalEffect.CurrentTechnique = NDrawWithShadowMap;
            NID = -1;
            lastTileId = -1;

            BShadowMap.SetValue(shadowMap);
            BID = -1;

            waterEffect.Parameters["LightViewProj"].SetValue(lightViewProjection);
            waterEffect.Parameters["ShadowMap"].SetValue(shadowMap);
        }

        public virtual void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
        {
        }

        /// <summary>
        /// Draws every live particle with the alpha effect, with wind off, fade 1 and alpha
        /// clamping on. A particle is skipped when its tile is inactive or when it lies more than
        /// π/2 off the facing direction seen from lastpos. Vertex buffer, indices and texture are
        /// only rebound when the particle id changes.
        /// </summary>
        public void drawParticles(ref GameTime gameTime, float face, ref Vector3 lastpos, ref Tile[][] map)
        {
            Model particle = null;
            free.matrixa = Matrix.Identity;
            free.vector3a = sundir;
            free.vector3a.Y = -sundir.Y;
            free.vector3b.X = free.vector3b.Y = free.vector3b.Z = 0;
            AWindDir.SetValue(free.vector3b); AWindAmount.SetValue(0); AFeelWind.SetValue(false); AFade.SetValue(1);
            Aalphaclamp.SetValue(true);

            int num = partman.getNumParticles();
            int lastid = -1;
            int id = -1;

            for (int i = 0; i < num; i++)
            {
                if (partman.getParticleData(i, ref particle, ref free.matrixa, ref free.vector3c, ref id))
                {
                    if (particle.Meshes.Count > 0)
                    {
                        // Tiles are 10 units wide, so a particle at X 35, Z 72 belongs to
                        // map[3][7]. Particles off the map are always drawn. map.Length bounds
                        // both indices, so the map is treated as square.
                        free.inta = (int)(free.vector3c.X / 10);
                        free.intb = (int)(free.vector3c.Z / 10);
                        if (free.inta < 0 || free.inta >= map.Length || free.intb < 0 || free.intb >= map.Length || map[free.inta][free.intb].active == true)
                        {
                            if (angleDiff(ref lastpos, ref free.vector3c, face) < Math.PI / 2)
                            {
                                AWorld.SetValue(free.matrixa);

                                if (lastid != id || lastid == -1)
                                {
                                    graphics.GraphicsDevice.SetVertexBuffer(particle.Meshes[0].MeshParts[0].VertexBuffer);
                                    graphics.GraphicsDevice.Indices = particle.Meshes[0].MeshParts[0].IndexBuffer;
                                    ATexture.SetValue(particle.Meshes[0].MeshParts[0].Effect.Parameters["Texture"].GetValueTexture2D());
                                    lastid = id;
                                }

                                alphaEffect.CurrentTechnique.Passes[0].Apply();
                                graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                        particle.Meshes[0].MeshParts[0].NumVertices, particle.Meshes[0].MeshParts[0].StartIndex, particle.Meshes[0].MeshParts[0].PrimitiveCount);
                            }
                        }
                    }
                }
            }
            // Leaves counter-clockwise culling set for whatever draws next.
            graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Draws one water rectangle and registers it with the sound manager. Nothing is drawn in
        /// the light pass, so water neither casts shadows nor writes light depth.
        /// </summary>
        public void drawWater(ref GameTime gameTime, Vector3 position, Vector2 size, Vector3 camPos)
        {
            if (drawShadowMap)
                return;

            // The model is scaled by size / 10 in X and Z, so size (40, 20) stretches it by 4 and
            // 2. texScale below uses the same ratio so the texture tiles in step with the size.
            Matrix.CreateScale(size.X / 10, 1, size.Y / 10, out free.matrixa);
            Matrix.CreateTranslation(ref position, out free.matrixb);
            Matrix.Multiply(ref free.matrixa, ref free.matrixb, out free.matrixc);
            free.vector3c.X = sundir.X;
            free.vector3c.Y = -sundir.Y;
            free.vector3c.Z = sundir.Z;

            graphics.GraphicsDevice.SetVertexBuffer(waterModel.Meshes[0].MeshParts[0].VertexBuffer);
            graphics.GraphicsDevice.Indices = waterModel.Meshes[0].MeshParts[0].IndexBuffer;
            waterEffect.Parameters["ViewProj"].SetValue(cameraViewProjection);
            waterEffect.Parameters["World"].SetValue(free.matrixc);
            waterEffect.Parameters["LightDirection"].SetValue(free.vector3c);
            waterEffect.Parameters["LightColor"].SetValue(sunspec);
            waterEffect.Parameters["AmbientColor"].SetValue(ambient);
            waterEffect.Parameters["shift"].SetValue(watershift);
            waterEffect.Parameters["colorShift"].SetValue(watercolorShift);
            waterEffect.Parameters["xCamPos"].SetValue(camPos);
            waterEffect.Parameters["xWaveHeight"].SetValue(.1f);
            waterEffect.Parameters["xTime"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            waterEffect.Parameters["xWindDirection"].SetValue(new Vector2(windDir.X, windDir.Z));
            waterEffect.Parameters["xWindForce"].SetValue(windStr);
            waterEffect.Parameters["texScale"].SetValue(size / 10);

            waterEffect.CurrentTechnique.Passes[0].Apply();
                graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                        waterModel.Meshes[0].MeshParts[0].NumVertices, waterModel.Meshes[0].MeshParts[0].StartIndex, waterModel.Meshes[0].MeshParts[0].PrimitiveCount);
                
                // position is a copy, so moving it to the rectangle's centre does not affect the
                // caller. For size (40, 20) the sound gets the average 30 unchanged. For (100, 60)
                // the average 80 is not below 80, so it gets 20.
                position.X += size.X / 2; position.Z += size.Y / 2;
                free.floata = (size.X + size.Y) / 2;
                if (free.floata < 80) //fixed distance
                    soundmanager.registerWater(ref position, free.floata);
                else //fixed loudness
                    soundmanager.registerWater(ref position, free.floata/4); 
        }

        /// <summary>
        /// Uploads the bone palette once, then draws each mesh part with the skinned effect.
        /// baseVertex grows by each part's vertex count, so with parts of 300 and 200 vertices the
        /// second draw starts at vertex 300. Textures are only bound in the visible pass.
        /// </summary>
        public void drawSkinnedModel(ref Model model, ref AnimationPlayer boneTransform, int modelid)
        {
            Matrix[] bones = boneTransform.GetSkinTransforms();

            // Pass skinning matrices to the skinning shader effect.
            SBones.SetValue(bones);
            baseVertex = 0;
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Set the vertex source to the mesh.
                    graphics.GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer);
                    graphics.GraphicsDevice.Indices = meshPart.IndexBuffer;

                    //draw normally
                    if (!drawShadowMap)
                        STexture.SetValue(meshPart.Effect.Parameters["Texture"].GetValueTexture2D());

                    skinnedEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, baseVertex, 0,
                                meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                    baseVertex += meshPart.NumVertices;
                }
            }
        }

        /// <summary>
        /// Draws exactly two pieces, mesh 0 part 0 and then mesh 1 part 0. Both draws use mesh 0's
        /// vertex and index buffers, so mesh 1 must live in those shared buffers right after mesh
        /// 0's vertices, which is where the second draw's baseVertex points.
        /// </summary>
        public void drawCharModel(ref Model model, ref AnimationPlayer boneTransform)
        {
            Matrix[] bones = boneTransform.GetSkinTransforms();

            // Pass skinning matrices to the skinning shader effect.
            SBones.SetValue(bones);
            baseVertex = 0;

            graphics.GraphicsDevice.SetVertexBuffer(model.Meshes[0].MeshParts[0].VertexBuffer);
            graphics.GraphicsDevice.Indices = model.Meshes[0].MeshParts[0].IndexBuffer;

            //draw normally
            if (!drawShadowMap)
            {
                if (characterTex == null)
                {
                    characterTex = model.Meshes[0].MeshParts[0].Effect.Parameters["Texture"].GetValueTexture2D();
                    characterHair = model.Meshes[1].MeshParts[0].Effect.Parameters["Texture"].GetValueTexture2D();
                }
                STexture.SetValue(characterTex);
            }

            skinnedEffect.CurrentTechnique.Passes[0].Apply();
            graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, baseVertex, 0,
                    model.Meshes[0].MeshParts[0].NumVertices, model.Meshes[0].MeshParts[0].StartIndex, model.Meshes[0].MeshParts[0].PrimitiveCount);

            baseVertex += model.Meshes[0].MeshParts[0].NumVertices;

            if (!drawShadowMap)
                STexture.SetValue(characterHair);

            skinnedEffect.CurrentTechnique.Passes[0].Apply();
            graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, baseVertex, 0,
                    model.Meshes[1].MeshParts[0].NumVertices, model.Meshes[1].MeshParts[0].StartIndex, model.Meshes[1].MeshParts[0].PrimitiveCount);
        }

        /// <summary>
        /// Chooses the draw path: animated objects go through the skinned path, and objects whose
        /// first effect technique name contains "Alpha" may shed leaves and take the alpha path.
        /// Everything else is drawn with the normal effect, rotated by its yaw and then translated.
        /// The normal effect's technique is whichever one was current last, usually set by a
        /// prepare call or by drawTile.
        /// </summary>
        public void drawSomeObject(ref Object ob, ref GameTime gameTime) //the base draw function in the game
        {
            if (ob.animate)
            {
                drawSkinnedModel(ref ob.model, ref ob.animationPlayer, ob.id);
            }
            else
            {
                if (ob.model.Meshes[0].Effects[0].CurrentTechnique.Name.Contains("Alpha"))
                {
                    makeTreeLeaves(ref ob);
                    drawAlphaObject(ref ob, ref gameTime);
                    return;
                }

                Matrix.CreateFromYawPitchRoll(ob.angle, 0, 0, out free.matrixa);
                Matrix.CreateTranslation(ref ob.position, out free.matrixb);
                Matrix.Multiply(ref free.matrixa, ref free.matrixb, out free.matrixc);

                NWorld.SetValue(free.matrixc); 
                // Bump mapping is turned off in the light pass and for objects without a bump map,
                // so NBumpMap can keep a stale texture without being sampled.
                if (ob.bumpmap == null || drawShadowMap == true)
                { 
                    NBumpSample.SetValue(false); 
                } 
                else 
                { 
                    NBumpSample.SetValue(true); 
                    NBumpMap.SetValue(ob.bumpmap); 
                } 

                baseVertex = 0;
                foreach (ModelMesh mesh in ob.model.Meshes)
                {
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        graphics.GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer);
                        graphics.GraphicsDevice.Indices = meshPart.IndexBuffer;
                        if(!drawShadowMap)
                            NTexture.SetValue(meshPart.Effect.Parameters["Texture"].GetValueTexture2D());

                        normalEffect.CurrentTechnique.Passes[0].Apply();
                        graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, baseVertex, 0,
                                    meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                        baseVertex += meshPart.NumVertices;
                    }
                }
            }
        }

        /// <summary>
        /// Draws an alpha-tested object that can sway. The roll is windStr × sin(windSpeed × t) /
        /// 64; with the LoadContent values it peaks near 0.0031 radians and repeats about every
        /// 15.7 seconds. The per-vertex wind amount adds the object's position along windDir / 32
        /// to the phase, so neighbouring objects sway out of step, peaking at 0.025.
        /// </summary>
        public void drawAlphaObject(ref Object obj, ref GameTime gameTime, float fade, bool alphaclamp, bool feelwind)
        {
            Matrix.CreateFromYawPitchRoll(obj.angle, 0, windStr * (float)Math.Sin(windSpeed * gameTime.TotalGameTime.TotalSeconds) / 64, out free.matrixa);
            Matrix.CreateTranslation(ref obj.position, out free.matrixb);
            Matrix.Multiply(ref free.matrixa, ref free.matrixb, out free.matrixc);

            AWorld.SetValue(free.matrixc);
            if (feelwind)
            {
                AWindDir.SetValue(windDir);
                AWindAmount.SetValue(windStr * (float)Math.Sin((obj.position.X * windDir.X +
                    obj.position.Z * windDir.Z) / 32 + windSpeed * gameTime.TotalGameTime.TotalSeconds)/8);
            }
            else
            {
                AWindDir.SetValue(Vector3.Zero);
                AWindAmount.SetValue(0);
            }
            AFeelWind.SetValue(feelwind);
            AFade.SetValue(fade);
            Aalphaclamp.SetValue(alphaclamp);

            // Blending is switched on only in the visible pass and restored to opaque afterwards,
            // so the light pass stays opaque throughout.
            if(!drawShadowMap)
                graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;

            baseVertex = 0;
            foreach (ModelMesh mesh in obj.model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    graphics.GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer);
                    graphics.GraphicsDevice.Indices = meshPart.IndexBuffer;
                    ATexture.SetValue(meshPart.Effect.Parameters["Texture"].GetValueTexture2D());
                    alphaEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, baseVertex, 0,
                                meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                    baseVertex += meshPart.NumVertices;
                }
            }

            if (!drawShadowMap)
                graphics.GraphicsDevice.BlendState = BlendState.Opaque;

            graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Default alpha draw: full opacity, alpha clamping and wind sway all on.
        /// </summary>
        public void drawAlphaObject(ref Object obj, ref GameTime gameTime)
        {
            drawAlphaObject(ref obj, ref gameTime, 1, true, true);
        }

        /// <summary>
        /// Draws a static model translated only by the shared ox/oy offset, with no rotation. Parts
        /// are drawn with cumulative baseVertex as in drawSomeObject.
        /// </summary>
        public void drawNormalObject(ref Model model, Texture2D bumpmap)
        {
            free.vector3a.X = ox;
            free.vector3a.Y = 0;
            free.vector3a.Z = oy;
            Matrix.CreateTranslation(ref free.vector3a, out free.matrixb);
            NWorld.SetValue(free.matrixb);
            if (bumpmap == null || drawShadowMap == true)
            {
                NBumpSample.SetValue(false);
            }
            else
            {
                NBumpSample.SetValue(true);
                NBumpMap.SetValue(bumpmap);
            }

            baseVertex = 0;
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    graphics.GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer);
                    graphics.GraphicsDevice.Indices = meshPart.IndexBuffer;
                    if (!drawShadowMap)
                        NTexture.SetValue(meshPart.Effect.Parameters["Texture"].GetValueTexture2D());

                    normalEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, baseVertex, 0,
                                meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                    baseVertex += meshPart.NumVertices;
                }
            }
        }		

        /// <summary>
        /// Draws a model that mixes solid and billboard parts at the ox/oy offset. Parts whose own
        /// technique name contains "Shadow" are drawn solid in both passes; the rest are billboards
        /// drawn only in the visible pass. BTexture is set only when BID is not already 0, so every
        /// billboard part drawn before the next BID reset must share one texture.
        /// </summary>
        protected void drawBillboardModel(ref Model model, ref GameTime gameTime) 
 		{ 
 			//set change in position 
 			Matrix.CreateTranslation(ox, 0, oy, out free.matrixc); 
 			NWorld.SetValue(free.matrixc); 
 			BWorld.SetValue(free.matrixc); 

 			NBumpSample.SetValue(false); 
 			baseVertex = 0; 

 			foreach (ModelMesh mesh in model.Meshes) 
 			{ 
 				foreach (ModelMeshPart meshPart in mesh.MeshParts) 
 				{ 
 					graphics.GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer); 
 					graphics.GraphicsDevice.Indices = meshPart.IndexBuffer;
                    if (meshPart.Effect.CurrentTechnique.Name.Contains("Shadow"))
                    {
                        graphics.GraphicsDevice.BlendState = BlendState.Opaque;
                        graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                        if (!drawShadowMap)
                            NTexture.SetValue(meshPart.Effect.Parameters["Texture"].GetValueTexture2D());

                        normalEffect.CurrentTechnique.Passes[0].Apply();
                        graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                    meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                        baseVertex += meshPart.NumVertices;
                    }
                    else if(!drawShadowMap) //don't draw billboards for shadows
 					{
 						if(BID == -1 || BID != 0)
 						{
 							BTexture.SetValue(meshPart.Effect.Parameters["Texture"].GetValueTexture2D()); 
 							BID = 0;
 						}

 						billboardEffect.CurrentTechnique = Bnormal;

 						//set each time we need to adjust different billboard types
 						BBillboardWidth.SetValue(meshPart.Effect.Parameters["BillboardWidth"].GetValueSingle()); 
 						BBillboardHeight.SetValue(meshPart.Effect.Parameters["BillboardHeight"].GetValueSingle()); 
 						BWindAmount.SetValue(meshPart.Effect.Parameters["WindAmount"].GetValueSingle()); 
 						BWindTime.SetValue((float)gameTime.TotalGameTime.TotalSeconds * .5f);

 						// Each billboard part is drawn twice. The first draw is opaque, writes
 						// depth and uses alpha-test direction 1. The second is alpha-blended, only
 						// reads depth and uses direction -1, so the second draw cannot change
 						// depth for later geometry.
 						graphics.GraphicsDevice.BlendState = BlendState.Opaque;
 						graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
 						BAlphaTestDirection.SetValue(1);
 						billboardEffect.CurrentTechnique.Passes[0].Apply(); 						 
 						graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, 
 							meshPart.StartIndex, meshPart.PrimitiveCount); 

 						graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend; //always use alpha blending for non shadow calls
 						graphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
						BAlphaTestDirection.SetValue(-1); 
 						billboardEffect.CurrentTechnique.Passes[0].Apply(); 						 
 						graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, 
 							meshPart.StartIndex, meshPart.PrimitiveCount); 
 					}
 				} 
 			} 
            // Restores opaque blending and default depth so later draws do not inherit the
            // billboard states.
            graphics.GraphicsDevice.BlendState = BlendState.Opaque;
            graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
 		}

        /// <summary>
        /// Tests the tile's 10 × 10 × 10 box against cameraFrustum, which must already be set. Tile
        /// (2, 3) spans (20, 0, 30) to (30, 10, 40). Partial overlap counts as visible.
        /// </summary>
        public bool fitTile(int tx, int ty)
        {
            free.vector3a.X = tx * 10; free.vector3a.Y = 0; free.vector3a.Z = ty * 10;
            free.vector3b.X = free.vector3a.X + 10; free.vector3b.Y = 10; free.vector3b.Z = free.vector3a.Z + 10;
            bbox.Min = free.vector3a;
            bbox.Max = free.vector3b;
            cameraFrustum.Intersects(ref bbox, out free.boola);
            return free.boola;
        }

        public void drawInstancedTile(ref Tile tl, GameTime gameTime, ref Vector3 lastspot, Matrix[] instances, int drawmode, int count) 
        { 
            ModelMeshPart part;
            // Part choice by mode: 0 is the ground part, 1 or 2 needs a second part, and 3 or 4
            // needs a third. A missing part or any other mode draws nothing.
            if (drawmode == 0)
            {
                part = tl.model.Meshes[0].MeshParts[0];
            }
            else if (drawmode == 1 || drawmode == 2)
            {
                if (tl.model.Meshes[0].MeshParts.Count == 1)
                    return;
                part = tl.model.Meshes[0].MeshParts[1];
            }
            else if (drawmode == 3 || drawmode == 4)
            {
                if (tl.model.Meshes[0].MeshParts.Count <= 2)
                    return;
                part = tl.model.Meshes[0].MeshParts[2];
            }
            else
            {
                return;
            }

            // Grows the instance buffer to exactly count entries when it is too small, disposing
            // the old one first. instances must hold at least count matrices.
            if (instanceVertexBuffer == null || count>instanceVertexBuffer.VertexCount)
            {
                if (instanceVertexBuffer != null)
                    instanceVertexBuffer.Dispose();
                instanceVertexBuffer = new DynamicVertexBuffer(graphics.GraphicsDevice, instanceVertexDeclaration,
                                                               count, BufferUsage.WriteOnly); 
            }

            //only tells how much space for pointers
            graphics.GraphicsDevice.SetVertexBuffer(null);
            // XNA 4 does not allow SetData on a buffer that is bound to the device, hence the
            // unbind above. Discard replaces the whole contents rather than waiting on earlier
            // draws.
            instanceVertexBuffer.SetData(instances, 0, count, SetDataOptions.Discard);
            // Stream 0 is the tile geometry with frequency 0, shared by every instance. Stream 1
            // is the instance buffer with frequency 1, so each drawn instance advances one matrix.
            graphics.GraphicsDevice.SetVertexBuffers(new VertexBufferBinding(part.VertexBuffer,
                                                                               part.VertexOffset, 0),
                                                     new VertexBufferBinding(instanceVertexBuffer, 0, 1));

            graphics.GraphicsDevice.Indices = part.IndexBuffer;
            free.inta = 0;
            NBumpSample.SetValue(false);
            // Ground parts use the instanced normal technique that matches the current pass, and
            // tl.worldMatrix goes into NWorld alongside the per-instance matrices.
            if (drawmode == 0)
            { 
                NBumpSample.SetValue(false);
                setTileTexture(ref NTexture, tl.id, drawmode, ref part);

                if (!drawShadowMap)
                    normalEffect.CurrentTechnique = NDrawWithShadowMapInst;
                else
                    normalEffect.CurrentTechnique = NCreateShadowMapInst;

                NWorld.SetValue(tl.worldMatrix);

                normalEffect.CurrentTechnique.Passes[0].Apply();
            }
            else
            {
                setTileTexture(ref BTexture, tl.id, drawmode, ref part);

                billboardEffect.CurrentTechnique = Binstanced;

                BBillboardWidth.SetValue(part.Effect.Parameters["BillboardWidth"].GetValueSingle()); 
                BBillboardHeight.SetValue(part.Effect.Parameters["BillboardHeight"].GetValueSingle());
                // Instanced billboards sway at 0.75 of the part's own wind amount with time slowed
                // to 0.4. Odd modes use alpha-test direction 1 and even modes -1, the same split
                // drawBillboardModel makes between its two draws.
                BWindAmount.SetValue(part.Effect.Parameters["WindAmount"].GetValueSingle()*.75f); 
                BWindTime.SetValue((float)gameTime.TotalGameTime.TotalSeconds * .4f);

                BWorld.SetValue(tl.worldMatrix);
                if (drawmode == 1 || drawmode==3)
                    BAlphaTestDirection.SetValue(1);
                else
                    BAlphaTestDirection.SetValue(-1);

                billboardEffect.CurrentTechnique.Passes[0].Apply();
            }

            // One call draws every instance; count copies of the part are rendered from the
            // buffers bound above.
            graphics.GraphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                                            part.NumVertices, part.StartIndex, part.PrimitiveCount, count);
        }

        /// <summary>
        /// Draws one tile in the given mode without instancing. Tile 0 is never drawn in the light
        /// pass. In the light pass only mode 0 reaches a draw, so only ground parts cast shadows.
        /// </summary>
        public void drawTile(ref Tile tl, GameTime gameTime, ref Vector3 lastspot, int drawmode)
        {
            if (drawShadowMap && tl.id == 0)
                return;

            // boola is set true here and not changed before it is read, so the buffers are always
            // bound.
            free.boola = true;
            free.floata = distanceIgnoreY(ref lastspot, ref tl.offset);
            NBumpSample.SetValue(false);
            ModelMeshPart part;
            if (drawmode == 0)
            {
                // Far or high views take a short path that draws part 0 whatever its technique.
                // Far means more than 110 units horizontally, and high means the viewer is above Y
                // 18. The light pass always takes this path too.
                if (drawShadowMap || lastspot.Y > 18 || free.floata > 110)
                {
                    part = tl.model.Meshes[0].MeshParts[0];
                    if(free.boola)
                    {
                        graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                        graphics.GraphicsDevice.Indices = part.IndexBuffer;
                    }
                    setTileTexture(ref NTexture, tl.id, 0, ref part);

                    if (!drawShadowMap)
                        normalEffect.CurrentTechnique = NDrawWithShadowMap;
                    else
                        normalEffect.CurrentTechnique = NCreateShadowMap;

                    NWorld.SetValue(tl.worldMatrix);

                    normalEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    return;
                }
            }

            if (drawmode == 0) 
            {
                part = tl.model.Meshes[0].MeshParts[0];
            }
            else if (drawmode == 1 || drawmode == 2)
            {
                if (tl.model.Meshes[0].MeshParts.Count == 1)
                    return;
                part = tl.model.Meshes[0].MeshParts[1];
            }
            else if (drawmode == 3 || drawmode == 4)
            {
                if (tl.model.Meshes[0].MeshParts.Count <= 2)
                    return;
                part = tl.model.Meshes[0].MeshParts[2];
            }
            else
            {
                return;
            }
            if(free.boola)
            {
                graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                graphics.GraphicsDevice.Indices = part.IndexBuffer;
            }

            // The close-up ground path only draws parts whose imported technique name contains
            // "Shadow"; other parts of mode 0 are skipped.
            if (drawmode == 0 && part.Effect.CurrentTechnique.Name.Contains("Shadow"))
            {
                if (!drawShadowMap)
                {
                    setTileTexture(ref NTexture, tl.id, 0, ref part);
                    normalEffect.CurrentTechnique = NDrawWithShadowMap;
                }
                else
                {
                    normalEffect.CurrentTechnique = NCreateShadowMap;
                }

                NWorld.SetValue(tl.worldMatrix);

                normalEffect.CurrentTechnique.Passes[0].Apply();
                graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                            part.NumVertices, part.StartIndex, part.PrimitiveCount);
            }
            else if (!drawShadowMap && drawmode != 0 && part.Effect.CurrentTechnique.Name.Contains("Billboard"))
            {
                setTileTexture(ref BTexture, tl.id, drawmode, ref part);
                // Tile 0's third part indexes vertices stored after part 1's. Its base vertex is
                // therefore part 1's vertex count: with 400 vertices in part 1, part 2 starts at
                // vertex 400.
                if (tl.id == 0 && drawmode >= 3)
                {
                    free.inta = tl.model.Meshes[0].MeshParts[1].NumVertices;
                }
                else
                {
                    free.inta = 0;
                }
        
                // The counters add part 1's vertex count on each billboard draw, whichever part is
                // drawn.
                drawncount++;
                vertCount += tl.model.Meshes[0].MeshParts[1].NumVertices;

                billboardEffect.CurrentTechnique = Bnormal;

                BBillboardWidth.SetValue(part.Effect.Parameters["BillboardWidth"].GetValueSingle());
                BBillboardHeight.SetValue(part.Effect.Parameters["BillboardHeight"].GetValueSingle());
                BWindAmount.SetValue(part.Effect.Parameters["WindAmount"].GetValueSingle() * .75f);
                BWindTime.SetValue((float)gameTime.TotalGameTime.TotalSeconds * .4f);

                BWorld.SetValue(tl.worldMatrix);
                if (drawmode == 1 || drawmode == 3)
                    BAlphaTestDirection.SetValue(1);
                else
                    BAlphaTestDirection.SetValue(-1);

                billboardEffect.CurrentTechnique.Passes[0].Apply();
                graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, free.inta, 0,
                            part.NumVertices, part.StartIndex, part.PrimitiveCount);        
            }
        }

        /// <summary>
        /// Draws an object attached to a named bone of an animated model. offset is multiplied
        /// before the bone's world transform, so it is applied in the bone's local space. Every
        /// part is drawn with base vertex 0, so each part's indices must address its own vertices
        /// from the start of its buffer. The normal effect's current technique is used as left by
        /// the last caller.
        /// </summary>
        public void drawHeldObject(ref Object held, ref SkinningData skin, ref AnimationPlayer aplay, string bone, Matrix offset)
        {
            int boneIndex = skin.BoneIndices[bone];
            free.matrixa = aplay.GetWorldTransforms()[boneIndex];
            Matrix.Multiply(ref offset, ref free.matrixa, out free.matrixb);
            
            NWorld.SetValue(free.matrixb);
            if (held.bumpmap == null || drawShadowMap == true)
            {
                NBumpSample.SetValue(false);
            }
            else
            {
                NBumpSample.SetValue(true);
                NBumpMap.SetValue(held.bumpmap);
            }

            foreach (ModelMesh mesh in held.model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    graphics.GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer);
                    graphics.GraphicsDevice.Indices = meshPart.IndexBuffer;
                    if (!drawShadowMap)
                        normalEffect.Parameters["Texture"].SetValue(meshPart.Effect.Parameters["Texture"].GetValueTexture2D());

                    // Drawn with whatever normalEffect technique is current, so the calling pass
                    // must already have selected the matching one.
                    normalEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                }
            }
        }

        #endregion
    }
}
