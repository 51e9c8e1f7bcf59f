/*
 * Holds the editor's global shader-effect state: the GLSL source pairs, the compiled programs
 * built from them, and the flags that decide which program draws. CompileAll builds the four
 * programs; the program properties stay null until it runs. GetActiveShader turns EffectEnabled
 * and CurrentEffect into a program. ApplyUIState copies a checkbox and dropdown into those flags,
 * and StartEntryEffectFade lowers an intensity value from 1 to 0 on a WinForms timer, which
 * GetEffectIntensity exposes. Everything is static, so every caller shares one state.
 */
using OpenTK.Graphics.OpenGL;
using System;
using System.Windows.Forms;

namespace WinFormsParallaxEditor.Managers
{
    public static class ShaderManager
    {
        /// <summary>
        /// GetActiveShader has no case for Minimal or Basic, so both fall to its default and get
        /// ParallaxShader.
        /// </summary>
        public enum ShaderEffect
        {
            Minimal,
            Basic,
            Glitch,
            ChromaticTV,
        }

        public static ShaderEffect CurrentEffect = ShaderEffect.Basic;
        /// <summary>
        /// When false, GetActiveShader returns ParallaxShader whatever CurrentEffect holds.
        /// </summary>
        public static bool EffectEnabled = true;
        public static bool IsAnimationPlaying = false;
        /// <summary>
        /// ApplyUIState stores the checkbox here but always sets EffectEnabled to false, so an
        /// effect chosen in the UI draws only after something else, such as StartEntryEffectFade,
        /// turns EffectEnabled back on.
        /// </summary>
        public static bool IsEffectPrimed = false;
        public static float CurrentEffectIntensity { get; private set; } = 1.0f;
        public static bool EntryEffectIsFading { get; private set; } = false;
        private static int _fadeDuration = 1000;
        private static System.Windows.Forms.Timer _fadeTimer;
        private static DateTime _fadeStart;
        private static Action _onFadeComplete;

        /// <summary>
        /// A fade already running is stopped and disposed first, without calling its onDone, so
        /// only one timer ever drives the intensity.
        /// </summary>
        public static void StartEntryEffectFade(ShaderEffect effect, int durationMs = 1000, Action onDone = null)
        {
            if (_fadeTimer != null)
            {
                _fadeTimer.Stop();
                _fadeTimer.Dispose();
            }

            CurrentEffect = effect;
            EffectEnabled = true;
            CurrentEffectIntensity = 1.0f;
            EntryEffectIsFading = true;
            _fadeDuration = durationMs;
            _fadeStart = DateTime.Now;
            _onFadeComplete = onDone;

            _fadeTimer = new System.Windows.Forms.Timer();
            // Roughly 60 ticks per second; the tick rate sets how smooth the fade looks, not how
            // long it lasts.
            _fadeTimer.Interval = 16; // ~60fps
            _fadeTimer.Tick += (s, e) =>
            {
                // Progress comes from wall-clock time, not a tick count, so late ticks do not
                // stretch the fade; with 1000 ms, a tick at 250 ms gives t = 0.25 and intensity
                // 0.75.
                double t = (DateTime.Now - _fadeStart).TotalMilliseconds / _fadeDuration;
                if (t >= 1.0)
                {
                    // State is reset and the timer released before onDone runs, so the callback
                    // can safely start another fade.
                    CurrentEffectIntensity = 0.0f;
                    EntryEffectIsFading = false;
                    _fadeTimer.Stop();
                    _fadeTimer.Dispose();
                    _fadeTimer = null;
                    _onFadeComplete?.Invoke();
                }
                else
                {
                    CurrentEffectIntensity = 1.0f - (float)t;
                }
            };
            _fadeTimer.Start();
        }

        /// <summary>
        /// Returns 1 whenever no fade is running, including after a fade ends, even though
        /// CurrentEffectIntensity is then left at 0.
        /// </summary>
        public static float GetEffectIntensity()
        {
            return EntryEffectIsFading ? CurrentEffectIntensity : 1.0f;
        }

        /// <summary>
        /// No matrix is applied, so a_Position must already be in clip space.
        /// </summary>
        public static string MinimalVertex = @"
            #version 120
            attribute vec3 a_Position;
            attribute vec2 a_TexCoord;
            varying vec2 v_TexCoord;
            void main() {
                gl_Position = vec4(a_Position, 1.0);
                v_TexCoord = a_TexCoord;
            }
        ";

        public static string MinimalFragment = @"
            #version 120
            uniform sampler2D u_Texture;
            varying vec2 v_TexCoord;
            void main() {
                gl_FragColor = texture2D(u_Texture, v_TexCoord);
            }
        ";

        /// <summary>
        /// Texture coordinates shift by a fraction of the camera offset; an offset of (10, 0) moves
        /// the UV by (0.2, 0).
        /// </summary>
        public static string ParallaxVertex =
        @"
            #version 120
            attribute vec3 a_Position;
            attribute vec2 a_TexCoord;
            uniform mat4 u_MVPMatrix;
            uniform vec2 u_CameraOffset;
            varying vec2 v_TexCoord;
            void main() {
                gl_Position = u_MVPMatrix * vec4(a_Position, 1.0);
                v_TexCoord = a_TexCoord + u_CameraOffset * 0.02;
            }";

        /// <summary>
        /// Fragments with alpha below 0.01 are discarded, so fully transparent parts of a layer
        /// leave the target untouched.
        /// </summary>
        public static string ParallaxFragment =
        @"
            #version 120
            uniform sampler2D u_Texture;
            varying vec2 v_TexCoord;
            void main() {
                vec4 color = texture2D(u_Texture, v_TexCoord);
                if (color.a < 0.01) discard;
                gl_FragColor = color;
            }";

        /// <summary>
        /// Sharing the parallax vertex stage means the glitch program needs the same u_MVPMatrix
        /// and u_CameraOffset uniforms.
        /// </summary>
        public static string GlitchVertex = ParallaxVertex;

        /// <summary>
        /// The glitch runs only when u_UseGlitch &gt; 0.5 and u_GlitchIntensity &gt; 0. UV space is
        /// cut into blocks of 0.02 by 0.005, scaled by (1 + u_BlockSizeMultiplier); a multiplier of
        /// 1 gives 0.04 by 0.01. Inside a block, each colour channel is sampled with its own
        /// horizontal shift of at most 0.01 × intensity. Only the size of the shift changes with
        /// u_Time. The result is mixed in at 0.5 × intensity.
        /// </summary>
        public static string GlitchFragment = @"
        #version 120
        uniform sampler2D u_Texture;
        uniform float u_Time;
        uniform float u_GlitchIntensity;
        uniform float u_UseGlitch;
        uniform float u_BlockSizeMultiplier;
        varying vec2 v_TexCoord;

        float random(vec2 co) {
            float a = 12.9898;
            float b = 78.233;
            float c = 43758.5453;
            float dt = dot(co.xy, vec2(a, b));
            float sn = mod(dt, 3.14);
            return fract(sin(sn) * c);
        }

        void main() {
            vec2 displacedCoord = v_TexCoord;
            vec4 baseColor = texture2D(u_Texture, displacedCoord);
            if (u_UseGlitch > 0.5 && u_GlitchIntensity > 0.0) {
                float blockWidth = 0.02 + (0.02 * u_BlockSizeMultiplier);
                float blockHeight = 0.005 + (0.005 * u_BlockSizeMultiplier);
                vec2 blockSize = vec2(blockWidth, blockHeight);

                vec2 blockCoord = floor(v_TexCoord / blockSize) * blockSize;
                float offsetAmount = 0.01 * random(vec2(blockCoord.x, blockCoord.y + u_Time)) * u_GlitchIntensity;

                vec2 offset1 = vec2((random(blockCoord + vec2(0.0, 0.0)) * 2.0 - 1.0) * offsetAmount, 0.0);
                vec2 offset2 = vec2((random(blockCoord + vec2(0.1, 0.0)) * 2.0 - 1.0) * offsetAmount, 0.0);
                vec2 offset3 = vec2((random(blockCoord + vec2(0.2, 0.0)) * 2.0 - 1.0) * offsetAmount, 0.0);

                float r = texture2D(u_Texture, clamp(v_TexCoord + offset1, 0.0, 1.0)).r;
                float g = texture2D(u_Texture, clamp(v_TexCoord + offset2, 0.0, 1.0)).g;
                float b = texture2D(u_Texture, clamp(v_TexCoord + offset3, 0.0, 1.0)).b;

                vec4 glitchedColor = vec4(r, g, b, baseColor.a);
                baseColor = mix(baseColor, glitchedColor, 0.5 * u_GlitchIntensity);
            }

            if (baseColor.a < 0.01) discard;
            gl_FragColor = baseColor;
        }";

        /// <summary>
        /// UVs come from the vertex position rather than a_TexCoord, which assumes a quad spanning
        /// -0.5 to 0.5; the camera offset is not applied here.
        /// </summary>
        public static string ChromTVVertex = @"
            #version 120
            attribute vec3 a_Position;
            attribute vec2 a_TexCoord;
            uniform mat4 u_MVPMatrix;
            varying vec2 v_TexCoord;

            void main() {
                gl_Position = u_MVPMatrix * vec4(a_Position, 1.0);

                // Convert from [-0.5, 0.5] quad position to [0,1] UV space with Y flipped
                v_TexCoord = vec2(a_Position.x + 0.5, 0.5 - a_Position.y);
            }
        ";

        /// <summary>
        /// Barrel distortion pushes each UV outward by cc × |cc|² × amount, where cc is its offset
        /// from the centre; with amount 1, a point 0.4 right of centre moves a further 0.064. The
        /// red and blue channels are then sampled slightly outward and inward along that same
        /// direction. Scanlines, small per-row colour shifts and up to 8% random flicker are then
        /// applied. The UV is clamped to 0.01–0.99 before and after distortion.
        /// </summary>
        public static string ChromTVFragment = @"
    #version 120

    uniform sampler2D u_Texture;
    uniform float u_Time;
    uniform vec2 u_Resolution;
    uniform float u_ChromaticIntensity;
    uniform float u_ScanlineIntensity;
    uniform float u_DistortionIntensity;
    varying vec2 v_TexCoord;

    // Random noise function
    float random(vec2 co) {
        return fract(sin(dot(co.xy, vec2(12.9898,78.233))) * 43758.5453);
    }

    // Barrel distortion function
    vec2 barrelDistortion(vec2 coord, float amt) {
        vec2 cc = coord - 0.5;
        float dist = dot(cc, cc);
        return coord + cc * dist * amt;
    }

    void main() {
        vec2 uv = clamp(v_TexCoord, 0.01, 0.99);

        // Apply barrel distortion and clamp
        vec2 distortedUV = barrelDistortion(uv, u_DistortionIntensity);
        distortedUV = clamp(distortedUV, 0.01, 0.99);

        // Sample texture with premultiplied alpha
        vec4 texColor = texture2D(u_Texture, distortedUV);
        texColor.rgb *= texColor.a;
        if (texColor.a < 0.01) discard;

        // Chromatic aberration offsets
        vec2 chromaOffset = (distortedUV - 0.5) * u_ChromaticIntensity * 0.01;

        float r = texture2D(u_Texture, distortedUV + chromaOffset).r * texColor.a;
        float g = texColor.g;
        float b = texture2D(u_Texture, distortedUV - chromaOffset).b * texColor.a;

        vec4 color = vec4(r, g, b, texColor.a);

        // Now that `color` and `distortedUV` exist, it's safe to use them
        if (u_ScanlineIntensity > 0.001) {
            float scanline = sin((distortedUV.y + u_Time * 0.5) * u_Resolution.y * 1.5);
            color.rgb -= scanline * u_ScanlineIntensity * 0.03;
        }

        // Subtle color shifts (vintage TV)
        color.r *= 1.0 + random(vec2(distortedUV.y, u_Time)) * 0.05;
        color.g *= 1.0 - random(vec2(distortedUV.y + 0.5, u_Time)) * 0.03;
        color.b *= 1.0 + random(vec2(distortedUV.y + 1.0, u_Time)) * 0.02;

        // Slight flicker
        float flicker = 1.0 - random(vec2(u_Time, distortedUV.y)) * 0.08;
        color.rgb *= flicker;

        gl_FragColor = color;
    }
";


        /// <summary>
        /// Null until CompileAll runs; GetActiveShader never returns MinimalShader.
        /// </summary>
        public static ShaderProgram MinimalShader { get; private set; }
        public static ShaderProgram ParallaxShader { get; private set; }
        public static ShaderProgram GlitchShader { get; private set; }
        public static ShaderProgram ChromTVShader { get; private set; }


        /// <summary>
        /// Each source pair is compiled into its own ShaderProgram; a second call replaces all four
        /// properties.
        /// </summary>
        public static void CompileAll()
        {
            MinimalShader = new ShaderProgram(MinimalVertex, MinimalFragment);
            ParallaxShader = new ShaderProgram(ParallaxVertex, ParallaxFragment);
            GlitchShader = new ShaderProgram(GlitchVertex, GlitchFragment);
            ChromTVShader = new ShaderProgram(ChromTVVertex, ChromTVFragment);
        }

        public static ShaderProgram GetActiveShader()
        {
            // A disabled effect takes priority over any CurrentEffect value.
            if (!EffectEnabled) return ParallaxShader;

            switch (CurrentEffect)
            {
                case ShaderEffect.Glitch:
                    return GlitchShader;
                case ShaderEffect.ChromaticTV:
                    return ChromTVShader;
                default:
                    return ParallaxShader;
            }
        }
        public static void ApplyUIState(CheckBox enableCheckBox, ComboBox dropdown)
        {
            IsEffectPrimed = enableCheckBox.Checked;
            EffectEnabled = false;

            if (IsEffectPrimed)
            {
                // No selection counts as "Parallax"; unknown text also falls to Basic through the
                // default case.
                string selectedText = dropdown.SelectedItem?.ToString() ?? "Parallax";

                switch (selectedText)
                {
                    case "Glitch":
                        CurrentEffect = ShaderEffect.Glitch;
                        break;
                    case "ChromaticTV":
                        CurrentEffect = ShaderEffect.ChromaticTV;
                        break;
                    case "Parallax":
                        CurrentEffect = ShaderEffect.Basic;
                        break;
                    default:
                        CurrentEffect = ShaderEffect.Basic;
                        break;
                }
            }
            else
            {
                // Unchecking the box resets the effect to Basic, so GetActiveShader would hand
                // back ParallaxShader even if EffectEnabled were later set.
                CurrentEffect = ShaderEffect.Basic;
            }
        }


    }
}
