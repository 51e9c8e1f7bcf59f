/*
 * Renders a list of textured layers as one shared quad in an OpenTK perspective scene, with an
 * optional screen-space overlay on top, and saves snapshots of that frame as portrait JPEGs.
 * EnsureQuad builds the quad's vertex array, vertex buffer and index buffer in the GLControl given
 * to SetActiveGLControl, and keeps their handles in static fields that Draw and DisposeResources
 * also use. Draw works out a projection and an eye position (orbiting, animated or fixed at the
 * origin), clamps the eye with LimitEyePositionXY, sets effect uniforms on the active shader, then
 * draws each layer in list order before the overlay. SaveSceneSnapshot chains Draw,
 * CaptureGLControl, CropToPortrait and SaveAsJpeg.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using WinFormsParallaxEditor.Managers;
using WinFormsParallaxEditor.Models; 
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.EngineOrbit.Managers; 

namespace WinFormsParallaxEditor
{
    
    /// Static renderer for 3D layered scenes using OpenTK.
    
    public static class Renderer3D
    {
        /// <summary>
        /// Control whose context EnsureQuad makes current before creating the quad buffers; it can
        /// differ from the control later passed to Draw.
        /// </summary>
        private static GLControl currentGLControl;
        /// <summary>
        /// Clearing quadInited makes the next EnsureQuad create a fresh set of buffers in the new
        /// control's context. Handles made in another context are not valid there.
        /// </summary>
        public static void SetActiveGLControl(GLControl control)
        {
            currentGLControl = control;
            quadInited = false;
        }


        
        /// <summary>
        /// Deletes only handles that are nonzero, against whichever context is current, then zeroes
        /// them so EnsureQuad rebuilds the quad on its next call.
        /// </summary>
        public static void DisposeResources()
        {
            if (quadVAO != 0) GL.DeleteVertexArray(quadVAO);
            if (quadVBO != 0) GL.DeleteBuffer(quadVBO);
            if (quadEBO != 0) GL.DeleteBuffer(quadEBO);
            quadVAO = quadVBO = quadEBO = 0;
            quadInited = false;
        }


        /// <summary>
        /// Safe to call every frame: once built, it returns at once unless the stored VAO is no
        /// longer a vertex array in the current context.
        /// </summary>
        public static void EnsureQuad()
        {

            // The flag alone is not enough, because a lost or switched context can leave
            // quadInited true while the handle is stale.
            if (quadInited)
            {
               
                if (quadVAO != 0 && GL.IsVertexArray(quadVAO))
                    return;
            }

            // With no usable control the quad is not built and quadVAO keeps its old value, so
            // Draw later skips the layers when it checks the VAO.
            if (currentGLControl == null || currentGLControl.IsDisposed)
            {
                Console.WriteLine("[EnsureQuad] GLControl not available or disposed.");
                return;
            }

            
            // The Gen calls below create objects in whatever context is current, so this control's
            // context must be current first.
            currentGLControl.MakeCurrent();
            Console.WriteLine("[EnsureQuad] Creating quad VAO/VBO...");

            quadVAO = GL.GenVertexArray();
            quadVBO = GL.GenBuffer();
            quadEBO = GL.GenBuffer();

            GL.BindVertexArray(quadVAO);

            GL.BindBuffer(BufferTarget.ArrayBuffer, quadVBO);
            GL.BufferData(BufferTarget.ArrayBuffer,
                quadVertices.Length * sizeof(float),
                quadVertices,
                BufferUsageHint.StaticDraw);

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, quadEBO);
            GL.BufferData(BufferTarget.ElementArrayBuffer,
                quadIndices.Length * sizeof(uint),
                quadIndices,
                BufferUsageHint.StaticDraw);

            // location=0 => aPos
            GL.EnableVertexAttribArray(0);
            // Each vertex is five floats (x, y, z, u, v), so the stride is 20 bytes and the
            // position is read from offset 0.
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 5 * sizeof(float), 0);

            // location=1 => aTexCoord
            GL.EnableVertexAttribArray(1);
            // The texture coordinate starts after the three position floats, at byte offset 12.
            GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, 5 * sizeof(float), 3 * sizeof(float));

            // Unbinding the VAO stops later buffer binds elsewhere from changing the recorded
            // attribute setup.
            GL.BindVertexArray(0);

            quadInited = true;
        }
        /// <summary>
        /// Sets the fixed-function blend equation for the draws that follow. Values with no case of
        /// their own fall through to standard alpha blending.
        /// </summary>
        private static void ApplyBlendMode(BlendMode mode)
        {
            switch (mode)
            {
                case BlendMode.Add:
                    GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.One);
                    break;
                case BlendMode.Multiply:
                    // Multiply yields source colour times destination colour and ignores source
                    // alpha.
                    GL.BlendFunc(BlendingFactorSrc.DstColor, BlendingFactorDest.Zero);
                    break;
                case BlendMode.Screen:
                    // Screen yields src + dst × (1 − src), which brightens and never goes past the
                    // sum of the two.
                    GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcColor);
                    break;
                case BlendMode.Normal:
                default:
                    GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                    break;
            }
        }


        /// <summary>
        /// Renders one frame into the back buffer of glControl and does not swap. The caller shows
        /// it with SwapBuffers, as SaveSceneSnapshot does after capturing.
        /// </summary>
        public static void Draw(
    GLControl glControl,
    List<LayerData> layers,
    float yawDeg,
    float pitchDeg,
    CameraSettings camera,
    float sceneColorR,
    float sceneColorG,
    float sceneColorB,
    float sceneColorA,
    OverlayData overlay = null,
    BlendMode overlayBlendMode = BlendMode.Normal)
        {
            // Runs before glControl is made current, so the quad is built in the context of the
            // control given to SetActiveGLControl.
            EnsureQuad();
            glControl.MakeCurrent();
            GL.Viewport(0, 0, glControl.Width, glControl.Height);
            GL.ClearColor(sceneColorR, sceneColorG, sceneColorB, sceneColorA);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            GL.Enable(EnableCap.Blend);
            // Normal blending is the starting state. Each layer and the overlay set their own mode
            // before they draw.
            ApplyBlendMode(BlendMode.Normal);

            float aspect = (float)glControl.Width / glControl.Height;
            float zNear = 0.7f;
            float zFar = 150.0f;
            // Half the height of the near plane. Example: FOV 60 gives tan(30°) × 0.7 ≈ 0.404, and
            // with a 16:9 control right ≈ 0.718.
            float halfHeight = (float)(Math.Tan((camera.FOV * Math.PI / 180f) / 2.0) * zNear);
            float top = +halfHeight;
            float bottom = -halfHeight;
            float right = halfHeight * aspect;
            float left = -right;

            // The frustum is symmetric about the axis, so this equals an ordinary perspective
            // projection built from the same FOV and aspect.
            Matrix4 projection = Matrix4.CreatePerspectiveOffCenter(left, right, bottom, top, zNear, zFar);
            // Default target when orbiting is off: the camera looks from the origin toward z =
            // −45.
            Vector3 pivot = new Vector3(0, 0, -45f);
            float distance = 10f;
            float eyeX = 0f, eyeY = 0f, eyeZ = 0f;

            // An animation in progress takes priority over orbiting. With no layers, orbiting is
            // skipped and the eye stays at the origin.
            if (camera.OrbitEnabled && layers.Count > 0 && !CameraAnimationManager.IsAnimating)
            {
                float zOrbit;
                if (camera.CurrentOrbitMode == CameraSettings.OrbitMode.Layer)
                {
                    // The index is clamped into range. Example: index 5 with three layers uses
                    // layer 2, and a negative index uses layer 0.
                    int idx = Math.Max(0, Math.Min(camera.OrbitAroundLayerIndex, layers.Count - 1));
                    zOrbit = -layers[idx].Depth;
                }
                else
                {
                    zOrbit = camera.PivotZ;
                }

                pivot = new Vector3(0, 0, zOrbit);
                // The radius equals the pivot's distance from the origin, so at yaw 0 and pitch 0
                // the eye lands exactly on the origin.
                distance = Math.Abs(zOrbit);

                float yawRad = MathHelper.DegreesToRadians(yawDeg);
                float pitchRad = MathHelper.DegreesToRadians(pitchDeg);

                // Spherical placement around the pivot. Example: pivot z −20 and yaw 30° give eyeX
                // = 20 × 0.5 = 10.
                eyeX = pivot.X + distance * (float)Math.Sin(yawRad) * (float)Math.Cos(pitchRad);
                eyeY = pivot.Y + distance * (float)Math.Sin(pitchRad);

                // With either limit set, the eye stays in the plane pivot.Z + distance and only
                // slides in X and Y, so the clamp below bounds a pan rather than a rotation.
                if (camera.LimitX != 0 || camera.LimitY != 0)
                {
                    eyeZ = pivot.Z + distance;
                }
                else
                {
                    eyeZ = pivot.Z + distance * (float)Math.Cos(yawRad) * (float)Math.Cos(pitchRad);
                }
            }
            else if (CameraAnimationManager.IsAnimating)
            {
                // The animation supplies the eye position, but pivot stays at its default of (0,
                // 0, −45).
                eyeX = CameraAnimationManager.EyeX;
                eyeY = CameraAnimationManager.EyeY;
                eyeZ = CameraAnimationManager.EyeZ;
                Console.WriteLine($"[Draw] IsAnimating: eye=({eyeX}, {eyeY}, {eyeZ}) pivot={pivot}");
            }
            else
            {
                eyeX = 0f;
                eyeY = 0f;
                eyeZ = 0f;
            }

            // Only X and Y are clamped. The Z value in the result is ignored, and eyeZ is passed
            // to LookAt directly.
            var limited = LimitEyePositionXY(eyeX, eyeY, eyeZ, pivot.X, pivot.Y,
                                            camera.LimitX, camera.LimitY);

            // Uses the clamped eye, so with LimitX 3 the eyeX of 10 from the example above becomes
            // 3 while the pivot stays the target.
            Matrix4 camView = Matrix4.LookAt(
                new Vector3(limited.limitedEyeX, limited.limitedEyeY, eyeZ),
                pivot,
                Vector3.UnitY
            );

            var shader = ShaderManager.GetActiveShader();
            shader.Use();
            ErrorCode err = GL.GetError();
            if (err != ErrorCode.NoError)
            {
                Console.WriteLine("GL ERROR after UseProgram: " + err);
            }

            int progId = shader.ProgramId;
            // GetUniformLocation returns −1 for names the active program lacks, which is why most
            // writes below check for a location of 0 or more.
            int loc_MVP = GL.GetUniformLocation(progId, "u_MVPMatrix");
            int loc_CameraOffset = GL.GetUniformLocation(progId, "u_CameraOffset");
            int loc_Time = GL.GetUniformLocation(progId, "u_Time");
            int loc_GlitchIntensity = GL.GetUniformLocation(progId, "u_GlitchIntensity");
            int loc_UseGlitch = GL.GetUniformLocation(progId, "u_UseGlitch");
            int loc_BlockSizeMult = GL.GetUniformLocation(progId, "u_BlockSizeMultiplier");
            int loc_Texture = GL.GetUniformLocation(progId, "u_Texture");

            int loc_ChromaticIntensity = GL.GetUniformLocation(progId, "u_ChromaticIntensity");
            int loc_ScanlineIntensity = GL.GetUniformLocation(progId, "u_ScanlineIntensity");
            int loc_DistortionIntensity = GL.GetUniformLocation(progId, "u_DistortionIntensity");
            int loc_Resolution = GL.GetUniformLocation(progId, "u_Resolution");

            // The camera offset is always zeroed, because the camera motion is already in the view
            // matrix.
            if (loc_CameraOffset >= 0)
                GL.Uniform2(loc_CameraOffset, 0f, 0f);

            if (ShaderManager.CurrentEffect == ShaderManager.ShaderEffect.Glitch)
            {
                if (ShaderManager.IsAnimationPlaying)
                {
                    // Time is seconds since local midnight wrapped to 0–999, so it keeps float
                    // precision but jumps back once every 1000 seconds.
                    GL.Uniform1(loc_Time, (float)(DateTime.Now.TimeOfDay.TotalSeconds % 1000));
                    // The shared effect intensity is scaled by a different factor for each
                    // uniform: ×5 here, and ×15.7, ×0.8 and ×0.5 in the ChromaticTV branch.
                    float glitchVal = ShaderManager.GetEffectIntensity() * 5f;
                    GL.Uniform1(loc_GlitchIntensity, glitchVal);
                    GL.Uniform1(loc_UseGlitch, 1.0f);
                    GL.Uniform1(loc_BlockSizeMult, 0.5f);
                }
                else
                {
                    GL.Uniform1(loc_GlitchIntensity, 0f);
                    GL.Uniform1(loc_UseGlitch, 0f);
                }
            }

            if (ShaderManager.CurrentEffect == ShaderManager.ShaderEffect.ChromaticTV)
{
    if (ShaderManager.IsAnimationPlaying)
    {
        if (loc_Time >= 0)
            GL.Uniform1(loc_Time, (float)(DateTime.Now.TimeOfDay.TotalSeconds % 1000));
        if (loc_ChromaticIntensity >= 0)
            GL.Uniform1(loc_ChromaticIntensity, ShaderManager.GetEffectIntensity() * 15.7f);
        if (loc_ScanlineIntensity >= 0)
            GL.Uniform1(loc_ScanlineIntensity, ShaderManager.GetEffectIntensity() * 0.8f);
        if (loc_DistortionIntensity >= 0)
            GL.Uniform1(loc_DistortionIntensity, ShaderManager.GetEffectIntensity() * 0.5f);
    }
    else
    {
        if (loc_Time >= 0)
            GL.Uniform1(loc_Time, 0f);
        if (loc_ChromaticIntensity >= 0)
            GL.Uniform1(loc_ChromaticIntensity, 0f);
        if (loc_ScanlineIntensity >= 0)
            GL.Uniform1(loc_ScanlineIntensity, 0f);
        if (loc_DistortionIntensity >= 0)
            GL.Uniform1(loc_DistortionIntensity, 0f);
    }
    // The shader is given a fixed 1024×1024 resolution whatever size the control is.
    if (loc_Resolution >= 0)
        GL.Uniform2(loc_Resolution, 1024f, 1024f);
}

            // Points the sampler at texture unit 0, which is the unit every draw below binds its
            // texture to.
            if (loc_Texture >= 0)
                GL.Uniform1(loc_Texture, 0);

            err = GL.GetError();
            if (err != ErrorCode.NoError)
            {
                Console.WriteLine("GL ERROR after setting uniforms: " + err);
            }

            GL.BindVertexArray(quadVAO);

            foreach (var layer in layers)
            {
                // Blend state is per layer, so each layer's mode decides how it mixes with
                // everything drawn before it.
                ApplyBlendMode(layer.BlendMode);
                (float layerZ, float uniformScale) = ComputeLayerTransform(layer.Depth);
                // OpenTK matrices apply left to right: scale, then translate, then view, then
                // projection. An explicit positive Scale overrides the depth-based scale.
                Matrix4 model =
                    Matrix4.CreateScale(layer.Scale > 0f ? layer.Scale : uniformScale) *
                    Matrix4.CreateTranslation(layer.OffsetX, layer.OffsetY, layerZ + layer.OffsetZ) *
                    camView *
                    projection;

                if (loc_MVP >= 0)
                    GL.UniformMatrix4(loc_MVP, false, ref model);

                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, layer.TextureId);
                // An invalid quad aborts the whole frame, including the overlay. An invalid
                // texture skips only that layer.
                if (quadVAO == 0 || !GL.IsVertexArray(quadVAO))
                {
                    Console.WriteLine("Draw skipped: invalid quadVAO.");
                    return;
                }
                if (layer.TextureId <= 0 || !GL.IsTexture(layer.TextureId))
                {
                    Console.WriteLine($"Skipping layer with invalid texture ID: {layer.TextureId}");
                    continue;
                }
                // Six indices give the quad's two triangles.
                GL.DrawElements(PrimitiveType.Triangles, quadIndices.Length, DrawElementsType.UnsignedInt, 0);
            }


            // The overlay needs both a live texture and its Bitmap, because the Bitmap's size sets
            // the aspect fit.
            if (overlay != null && overlay.TextureId > 0 && GL.IsTexture(overlay.TextureId) && overlay.Bitmap != null)
            {

                GL.Disable(EnableCap.DepthTest);
                ApplyBlendMode(overlayBlendMode);

                // overlay pixel 
                float overlayAspect = (float)overlay.Bitmap.Width / overlay.Bitmap.Height;
                // Compared with the overlay's aspect to fit the whole overlay inside the control
                // without distortion.
                float glControlAspect = (float)glControl.Width / glControl.Height;


                float sx, sy;
                // Example: a 1000×1000 overlay in a 1600×900 control has aspect 1 < 1.78, so sy =
                // 1 and sx ≈ 0.5625, filling the height with bars at the sides.
                if (overlayAspect >= glControlAspect)
                {
                    sx = 1f;
                    sy = glControlAspect / overlayAspect;
                }
                else
                {
                    sy = 1f;
                    sx = overlayAspect / glControlAspect;
                }
                // The quad spans −0.5 to 0.5, so doubling it makes a scale of 1 cover clip space
                // from −1 to 1 on that axis.
                Matrix4 scaleMat = Matrix4.CreateScale(2f * sx, 2f * sy, 1f);
                Matrix4 camOverlayView = Matrix4.Identity;
                Matrix4 camOverlayProj = Matrix4.Identity;


                // View and projection are identity, so the overlay is drawn directly in clip space
                // and ignores the camera.
                Matrix4 model = scaleMat * camOverlayView * camOverlayProj;

                if (loc_MVP >= 0)
                    GL.UniformMatrix4(loc_MVP, false, ref model);

                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, overlay.TextureId);
                GL.DrawElements(PrimitiveType.Triangles, quadIndices.Length, DrawElementsType.UnsignedInt, 0);

                GL.Enable(EnableCap.DepthTest);
            }
            GL.BindVertexArray(0);
        }


        /// <summary>
        /// A limit that is null, zero or negative leaves that axis free. Each limit bounds the
        /// eye's offset from the pivot, not its absolute position.
        /// </summary>
        private static (float limitedEyeX, float limitedEyeY, float limitedEyeZ) LimitEyePositionXY(
            float eyeX,
            float eyeY,
            float eyeZ,
            float pivotX,
            float pivotY,
            float? maxOffsetX,
            float? maxOffsetY)
        {
            // With neither axis limited, the input comes back unchanged.
            if ((!maxOffsetX.HasValue || maxOffsetX.Value <= 0f) &&
                (!maxOffsetY.HasValue || maxOffsetY.Value <= 0f))
            {
                return (eyeX, eyeY, eyeZ);
            }

            float deltaX = eyeX - pivotX;
            float deltaY = eyeY - pivotY;

            // Example: pivot X 0, eye X 10 and limit 3 give a delta of 10, clamped to 3. An eye X
            // of −10 would give −3.
            float clampedDeltaX = (maxOffsetX.HasValue && maxOffsetX.Value > 0f)
                                  ? Math.Max(-maxOffsetX.Value, Math.Min(deltaX, maxOffsetX.Value))
                                  : deltaX;

            float clampedDeltaY = (maxOffsetY.HasValue && maxOffsetY.Value > 0f)
                                  ? Math.Max(-maxOffsetY.Value, Math.Min(deltaY, maxOffsetY.Value))
                                  : deltaY;

            float limitedEyeX = pivotX + clampedDeltaX;
            float limitedEyeY = pivotY + clampedDeltaY;

            return (limitedEyeX, limitedEyeY, eyeZ);
        }

        /// <returns>(x=actualZ, y=scale)</returns>

        private static (float layerZ, float uniformScale) ComputeLayerTransform(float inputDepth)
        {
            // Depth is measured into the screen, so depth 10 gives z −10 and a scale of 14.5 + 5 =
            // 19.5. The larger scale offsets the smaller look of farther layers.
            float zVal = -inputDepth;                 
            float scaleVal = 14.5f + (inputDepth * 0.5f);
            return (zVal, scaleVal);
        }


        /// <summary>
        /// The overlay always uses Normal blending here, and the scene background colour is used as
        /// the clear colour.
        /// </summary>
        public static void SaveSceneSnapshot(GLControl glControl, List<LayerData> layers, CameraSettings camera, SceneSettings scene, float yawDeg, float pitchDeg, string savePath, WinFormsParallaxEditor.EngineOrbit.Managers.OverlayData overlay = null)
        {
            Draw(glControl, layers, yawDeg, pitchDeg, camera,
                 scene.BackgroundColorR, scene.BackgroundColorG, scene.BackgroundColorB, scene.BackgroundColorA,
                 overlay, BlendMode.Normal);
            // The frame is read from the back buffer before the swap, which leaves it undefined.
            using (var fullSizeBitmap = CaptureGLControl(glControl))
            {
                using (var croppedBitmap = CropToPortrait(fullSizeBitmap))
                {
                    SaveAsJpeg(croppedBitmap, savePath, 75L);
                }
            }
            glControl.SwapBuffers();
        }

        public static Bitmap CaptureGLControl(GLControl glControl)
        {
            // Pixels are read from whichever context is current, so this control's context is made
            // current first.
            glControl.MakeCurrent();

            int width = glControl.Width;
            int height = glControl.Height;
            // 24 bits per pixel matches the three-byte BGR layout requested from ReadPixels.
            Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // GDI+ pads each row to a multiple of 4 bytes, which lines up with OpenGL's default
            // pack alignment of 4. The data is copied straight into the locked bits.
            GL.ReadPixels(0, 0, width, height, OpenTK.Graphics.OpenGL.PixelFormat.Bgr, PixelType.UnsignedByte, bmpData.Scan0);

            bmp.UnlockBits(bmpData);

            // OpenGL returns rows from the bottom up, and a 180° rotation plus a horizontal flip
            // equals a vertical flip, which puts the top row first.
            bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

            return bmp;
        }
        
        /// <summary>
        /// Cuts the largest centred region with the target width-to-height ratio, 9:16 by default,
        /// out of the bitmap. The caller owns and disposes both bitmaps.
        /// </summary>
        public static Bitmap CropToPortrait(Bitmap original, float targetAspect = (9f/16f))
        {
            int originalWidth = original.Width;
            int originalHeight = original.Height;
            float originalAspect = (float)originalWidth / originalHeight;
            int cropWidth = originalWidth;
            int cropHeight = originalHeight;

            // A wider source keeps its full height and loses width. Example: 1920×1080 gives a
            // crop width of (int)(1080 × 0.5625) = 607.
            if (originalAspect > targetAspect)
            {
                cropWidth = (int)(originalHeight * targetAspect);
            }
            else
            {
                cropHeight = (int)(originalWidth / targetAspect);
            }

            // Centres the crop. For 1920×1080, startX = (1920 − 607) / 2 = 656. For 400×1000,
            // cropHeight = (int)(400 / 0.5625) = 711 and startY = 144.
            int startX = (originalWidth - cropWidth) / 2;
            int startY = (originalHeight - cropHeight) / 2;
            Rectangle cropRect = new Rectangle(startX, startY, cropWidth, cropHeight);

            // Drawing the source rectangle into a same-size destination copies the pixels 1:1.
            Bitmap cropped = new Bitmap(cropWidth, cropHeight);
            using (Graphics g = Graphics.FromImage(cropped))
            {
                g.DrawImage(original, new Rectangle(0, 0, cropWidth, cropHeight), cropRect, GraphicsUnit.Pixel);
            }
            return cropped;
        }
        
        /// <summary>
        /// Quality is passed as a long because that is the EncoderParameter overload the JPEG
        /// quality setting takes. JPEG quality runs 0–100.
        /// </summary>
        public static void SaveAsJpeg(Bitmap bmp, string path, long quality = 75L)
        {
            // Finds the installed GDI+ encoder whose format ID is JPEG.
            var jpegEncoder = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders()
                .FirstOrDefault(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);

            var encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
            encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

            // FileMode.Create replaces any existing file at the path, and FileShare.None locks it
            // while the image is written.
            using (var fstream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                bmp.Save(fstream, jpegEncoder, encoderParams);
            }
        }

        /// <summary>
        /// GL handles for the shared quad. Zero means none, and DisposeResources resets all three
        /// to zero.
        /// </summary>
        private static int quadVAO = 0;
        private static int quadVBO = 0;
        private static int quadEBO = 0;
        /// <summary>
        /// True once EnsureQuad has built the quad in the current active control.
        /// </summary>
        private static bool quadInited = false;

        /// <summary>
        /// A unit square centred on the origin in the z = 0 plane. Its top vertices get v = 0, so
        /// image row 0 appears at the top of the quad.
        /// </summary>
        private static readonly float[] quadVertices = new float[]
        {
            -0.5f,  0.5f, 0.0f, 0f, 0f,
            -0.5f, -0.5f, 0.0f, 0f, 1f,
             0.5f, -0.5f, 0.0f, 1f, 1f,
             0.5f,  0.5f, 0.0f, 1f, 0f
        };
        /// <summary>
        /// Both triangles wind counter-clockwise as seen from +Z, so together they cover the
        /// square.
        /// </summary>
        private static readonly uint[] quadIndices = new uint[]
        {
            0, 1, 2, 
            0, 2, 3  
        };
    }
}
