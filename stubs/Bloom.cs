// Stand-in for the BloomPostprocess component the game drew every screen through (part of its
// renderer). It keeps the call shape: BeginDraw sends the screen into a render target and Draw
// puts that target on the back buffer, unchanged. No bloom, blur or sepia is applied; the
// settings, Sepia and lightPosition are only held.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BloomPostprocess
{
    public class BloomSettings
    {
        /// <summary>The game picks presets 5 and 6; the stand-in has seven, all alike.</summary>
        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(), new BloomSettings(), new BloomSettings(), new BloomSettings(),
            new BloomSettings(), new BloomSettings(), new BloomSettings(),
        };
    }

    public class BloomComponent : DrawableGameComponent
    {
        public BloomSettings Settings;
        public float Sepia;
        public Vector2 lightPosition;

        SpriteBatch spriteBatch;
        RenderTarget2D sceneRenderTarget;

        public BloomComponent(Game game) : base(game) { }

        public void LoadContent(ref SpriteBatch batch)
        {
            spriteBatch = batch;
        }

        /// <summary>What draws next goes into the scene target, sized to the back buffer.</summary>
        public void BeginDraw()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            if (sceneRenderTarget == null || sceneRenderTarget.Width != pp.BackBufferWidth
                || sceneRenderTarget.Height != pp.BackBufferHeight)
            {
                if (sceneRenderTarget != null)
                    sceneRenderTarget.Dispose();
                sceneRenderTarget = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight,
                    false, pp.BackBufferFormat, pp.DepthStencilFormat);
            }
            GraphicsDevice.SetRenderTarget(sceneRenderTarget);
        }

        /// <summary>Puts the scene target on the back buffer.</summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(null);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            spriteBatch.Draw(sceneRenderTarget, Vector2.Zero, Color.White);
            spriteBatch.End();
        }

        /// <summary>The shadow map is used unblurred; the target is left as it was drawn.</summary>
        public void DrawBlur(ref RenderTarget2D target)
        {
        }
    }
}
