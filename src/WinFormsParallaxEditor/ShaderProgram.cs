/*
 * Wraps one linked GL shader program built from vertex and fragment source, throwing an Exception
 * with the GL info log if a compile or the link fails. Each failure path deletes the shader and
 * program objects made so far, and on success the shaders are detached and deleted so that only
 * ProgramId remains. The constructor and Use both need a current GL context.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace WinFormsParallaxEditor
{
    public class ShaderProgram
    {
        public int ProgramId { get; private set; }

        public ShaderProgram(string vertexSource, string fragmentSource)
        {
            int vs = CompileShader(ShaderType.VertexShader, vertexSource);
            int fs;
            try
            {
                fs = CompileShader(ShaderType.FragmentShader, fragmentSource);
            }
            catch
            {
                // The vertex shader compiled, so it is released before the error goes on.
                GL.DeleteShader(vs);
                throw;
            }

            ProgramId = GL.CreateProgram();
            GL.AttachShader(ProgramId, vs);
            GL.AttachShader(ProgramId, fs);
            GL.LinkProgram(ProgramId);
            GL.GetProgram(ProgramId, GetProgramParameterName.LinkStatus, out int success);
            if (success == 0)
            {
                string info = GL.GetProgramInfoLog(ProgramId);
                GL.DeleteProgram(ProgramId);
                GL.DeleteShader(vs);
                GL.DeleteShader(fs);
                throw new Exception($"Program link error: {info}");
            }

            // Detaching before deleting frees the shader objects now, not when the program is
            // deleted.
            GL.DetachShader(ProgramId, vs);
            GL.DetachShader(ProgramId, fs);
            GL.DeleteShader(vs);
            GL.DeleteShader(fs);
        }

        private int CompileShader(ShaderType type, string source)
        {
            int shader = GL.CreateShader(type);
            GL.ShaderSource(shader, source);
            GL.CompileShader(shader);
            GL.GetShader(shader, ShaderParameter.CompileStatus, out int success);
            if (success == 0)
            {
                string info = GL.GetShaderInfoLog(shader);
                GL.DeleteShader(shader);
                // The message begins with the enum name, e.g. "VertexShader compile error: ...".
                throw new Exception($"{type} compile error: {info}");
            }
            return shader;
        }

        public void Use()
        {
            GL.UseProgram(ProgramId);
        }
    }
}
