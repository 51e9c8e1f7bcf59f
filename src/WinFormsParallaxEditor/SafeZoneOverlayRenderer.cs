/*
 * Darkens the parts of a GLControl that lie outside a centered safe rectangle of a chosen
 * width-to-height ratio, using at most two translucent black bands drawn as screen-space quads.
 * Draw makes the control's context current, creates a pass-through shader and vertex objects on
 * first use, then rebuilds the band vertices on every call from the control's current size.
 * SetTargetSafeAspect only affects later Draw calls. The GL objects are created in whichever
 * context is current on the first Draw, so one instance belongs to one control.
 */
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using OpenTK;

namespace WinFormsParallaxEditor
{
    public class SafeZoneOverlayRenderer
    {
        private int _vao;
        private int _vbo;
        private int _shader;
        private bool _initialized = false;
        /// <summary>
        /// Width over height; 9/16 describes a portrait safe area.
        /// </summary>
        private float _targetSafeAspect = 9f / 16f;

        public void SetTargetSafeAspect(float aspect)
        {
            _targetSafeAspect = aspect;
        }

        private readonly string vertexShaderSrc = @"
        #version 150 core
        in vec2 a_Position;
        in vec4 a_Color;
        out vec4 v_Color;
        void main() {
            gl_Position = vec4(a_Position, 0.0, 1.0);
            v_Color = a_Color;
        }
    ";

        private readonly string fragmentShaderSrc = @"
        #version 150 core
        in vec4 v_Color;
        out vec4 FragColor;
        void main() {
            FragColor = v_Color;
        }
    ";

        public void Draw(OpenTK.GLControl glControl)
        {
            // 🔥 ГАРАНТИРУЕМ, ЧТО МЫ РИСУЕМ В ПРАВИЛЬНОЕ ОКНО
            glControl.MakeCurrent();

            // Creation waits for the first Draw because GL objects need a current context.
            if (!_initialized)
            {
                _shader = CompileProgram(vertexShaderSrc, fragmentShaderSrc);
                _vao = GL.GenVertexArray();
                _vbo = GL.GenBuffer();
                _initialized = true;

            }

            float canvasW = glControl.Width;
            float canvasH = glControl.Height;
            float canvasAspect = canvasW / canvasH;

            float safeW = canvasW;
            float safeH = canvasH;

            float safeAspect = _targetSafeAspect;

            // Логика COVER/FIT
            if (canvasAspect > safeAspect)   // COVER
            {
                // The canvas is wider than the safe ratio, so the safe area keeps the full height
                // and narrows; e.g. 1600x900 with 9/16 gives safeW = 900 × 0.5625 = 506.25.
                safeW = canvasH * safeAspect;
            }
            else                              // FIT
            {
                // The canvas is narrower or equal, so the safe area keeps the full width and
                // shortens; at equal ratios safeH equals canvasH and no band is drawn.
                safeH = canvasW / safeAspect;
            }

            // Each offset is the band's share of its side; for 1600x900, offsetX = (1600 − 506.25)
            // / 2 / 1600 ≈ 0.342 and offsetY = 0.
            float offsetX = (canvasW - safeW) / 2 / canvasW;
            float offsetY = (canvasH - safeH) / 2 / canvasH;

            float dimOpacity = 0.6f;

            // Maps the offsets into normalized device coordinates (−1..1): offsetX 0.342 gives
            // leftNDC ≈ −0.316 and rightNDC ≈ 0.316, while top and bottom stay at ±1, so only the
            // side bands are emitted.
            float leftNDC = -1 + 2 * offsetX;
            float rightNDC = 1 - 2 * offsetX;
            float topNDC = 1 - 2 * offsetY;
            float bottomNDC = -1 + 2 * offsetY;

            List<float> vertices = new();

            // ---------- ЛЕВО ----------
            if (leftNDC > -1)
            {
                // Each vertex is six floats, x and y followed by black RGB and the dim alpha; four
                // corners make one quad.
                vertices.AddRange(new float[]
                {
            -1,  1, 0, 0, 0, dimOpacity,
             leftNDC,  1, 0, 0, 0, dimOpacity,
             leftNDC, -1, 0, 0, 0, dimOpacity,
            -1, -1, 0, 0, 0, dimOpacity
                });
            }

            // ---------- ПРАВО ----------
            if (rightNDC < 1)
            {
                vertices.AddRange(new float[]
                {
             rightNDC,  1, 0, 0, 0, dimOpacity,
               1,  1, 0, 0, 0, dimOpacity,
               1, -1, 0, 0, 0, dimOpacity,
             rightNDC, -1, 0, 0, 0, dimOpacity
                });
            }

            // ---------- ВЕРХ ----------
            if (topNDC < 1)
            {
                // Top and bottom bands run only from leftNDC to rightNDC, so they never overlap
                // the side bands; when they appear, the side offsets are zero and they span the
                // full width.
                vertices.AddRange(new float[]
                {
             leftNDC,   topNDC,  0, 0, 0, dimOpacity,
             rightNDC,  topNDC, 0, 0, 0, dimOpacity,
             rightNDC, 1, 0, 0, 0, dimOpacity,
             leftNDC, 1, 0, 0, 0, dimOpacity
                });
            }

            // ---------- НИЗ ----------
            if (bottomNDC > -1)
            {
                vertices.AddRange(new float[]
                {
             leftNDC,  -1, 0, 0, 0, dimOpacity,
             rightNDC,  -1, 0, 0, 0, dimOpacity,
             rightNDC, bottomNDC, 0, 0, 0, dimOpacity,
             leftNDC, bottomNDC, 0, 0, 0, dimOpacity
                });
            }

            // ---------- РИСОВАНИЕ ----------
            GL.BindVertexArray(_vao);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vbo);
            // Refilled every frame; with no bands the list is empty and nothing is drawn.
            GL.BufferData(BufferTarget.ArrayBuffer, vertices.Count * sizeof(float), vertices.ToArray(), BufferUsageHint.DynamicDraw);

            int stride = 6 * sizeof(float);
            GL.EnableVertexAttribArray(0);
            // Indices 0 and 1 match the locations bound to a_Position and a_Color in
            // CompileProgram before linking.
            GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false, stride, 0);
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 4, VertexAttribPointerType.Float, false, stride, 2 * sizeof(float));

            GL.UseProgram(_shader);
            GL.Disable(EnableCap.DepthTest);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

            int verticesPerQuad = 4;
            // 24 floats per quad; e.g. two bands give 48 floats and two fan draws.
            int quadCount = vertices.Count / (verticesPerQuad * 6);

            for (int i = 0; i < quadCount; i++)
            {
                GL.DrawArrays(PrimitiveType.TriangleFan, i * verticesPerQuad, verticesPerQuad);
            }

            // Leaves blending off and depth testing on, whatever the state was before the call.
            GL.BindVertexArray(0);
            GL.UseProgram(0);
            GL.Disable(EnableCap.Blend);
            GL.Enable(EnableCap.DepthTest);
        }

        /// <summary>
        /// Compiles and links without reading status or logs; the shaders are deleted right after
        /// linking, which GL defers while they remain attached.
        /// </summary>
        private int CompileProgram(string vert, string frag)
        {
            int vs = GL.CreateShader(ShaderType.VertexShader);
            GL.ShaderSource(vs, vert);
            GL.CompileShader(vs);

            int fs = GL.CreateShader(ShaderType.FragmentShader);
            GL.ShaderSource(fs, frag);
            GL.CompileShader(fs);

            int program = GL.CreateProgram();
            GL.AttachShader(program, vs);
            GL.AttachShader(program, fs);
            GL.BindAttribLocation(program, 0, "a_Position");
            GL.BindAttribLocation(program, 1, "a_Color");
            GL.LinkProgram(program);

            GL.DeleteShader(vs);
            GL.DeleteShader(fs);
            return program;
        }
    }
}
