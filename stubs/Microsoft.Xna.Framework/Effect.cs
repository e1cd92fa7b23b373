// Stand-in for Microsoft XNA Framework 3.1's Effect: it is read from the effect's .fx source
// instead of compiled code, keeps its parameters' values, techniques and passes by name, and runs
// no shader. It is not the real framework.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect
    {
        private readonly EffectParameterCollection parameters = new EffectParameterCollection();
        private readonly EffectTechniqueCollection techniques = new EffectTechniqueCollection();
        private EffectTechnique currentTechnique;

        /// <summary>
        /// Reads, in file order, the top-level parameters (samplers and textures aside) with a float
        /// initial value where the source gives one, and each technique with its passes.
        /// </summary>
        internal Effect(GraphicsDevice graphicsDevice, string source)
        {
            source = Regex.Replace(source, @"//[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
            int depth = 0, start = 0;
            string header = "";
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] == '{' && depth++ == 0)
                {
                    header = source.Substring(start, i - start).Trim();
                    start = i + 1;
                }
                else if (source[i] == '}' && --depth == 0)
                {
                    Match technique = Regex.Match(header, @"^technique\s+(\w+)$");
                    if (technique.Success)
                    {
                        List<EffectPass> passes = new List<EffectPass>();
                        foreach (Match pass in Regex.Matches(source.Substring(start, i - start), @"\bpass\s+(\w+)"))
                        {
                            passes.Add(new EffectPass(graphicsDevice, pass.Groups[1].Value));
                        }
                        techniques.Add(new EffectTechnique(technique.Groups[1].Value, passes));
                    }
                    start = i + 1;
                }
                else if (source[i] == ';' && depth == 0)
                {
                    Match declaration = Regex.Match(source.Substring(start, i - start).Trim(),
                        @"^(?:uniform\s+)?(\w+)\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?\s*(?::[^=]*)?(?:=\s*(\S+))?$");
                    string type = declaration.Groups[1].Value;
                    // Texture and sampler declarations never become parameters here, so asking
                    // Parameters for one by name gives null, whereas XNA's Effect.Parameters holds
                    // an entry for them too.
                    if (declaration.Success && !Regex.IsMatch(type, "^(sampler|texture)", RegexOptions.IgnoreCase))
                    {
                        Match vector = Regex.Match(type, @"^float(\d)$");
                        int components = vector.Success ? int.Parse(vector.Groups[1].Value) : 1;
                        int count = declaration.Groups[3].Success ? int.Parse(declaration.Groups[3].Value) : 1;
                        EffectParameter parameter = new EffectParameter(declaration.Groups[2].Value, components, count);
                        float initialValue;
                        // Only an initialiser that parses as one float is kept, and only in the
                        // first element; vector, array and expression initialisers leave zeros,
                        // whereas XNA keeps every default value compiled into the effect.
                        if (float.TryParse(declaration.Groups[4].Value.TrimEnd('f'), NumberStyles.Float,
                            CultureInfo.InvariantCulture, out initialValue))
                        {
                            parameter.SetValue(initialValue);
                        }
                        parameters.Add(parameter);
                    }
                    start = i + 1;
                }
            }
            currentTechnique = techniques.Count > 0 ? techniques[0] : null;
        }

        public EffectParameterCollection Parameters
        {
            get { return parameters; }
        }

        public EffectTechniqueCollection Techniques
        {
            get { return techniques; }
        }

        public EffectTechnique CurrentTechnique
        {
            get { return currentTechnique; }
            set { currentTechnique = value; }
        }

        /// <summary>
        /// Does nothing in this stub, whereas XNA's Effect.Begin starts the effect on the device.
        /// </summary>
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectParameter
    {
        internal readonly string Name;
        private readonly int components;
        private readonly float[] data;

        internal EffectParameter(string name, int components, int count)
        {
            Name = name;
            this.components = components;
            data = new float[components * count];
        }

        public void SetValue(float value)
        {
            data[0] = value;
        }

        public void SetValue(float[] value)
        {
            value.CopyTo(data, 0);
        }

        public void SetValue(Vector2[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                data[i * components] = value[i].X;
                data[i * components + 1] = value[i].Y;
            }
        }

        public float GetValueSingle()
        {
            return data[0];
        }

        public float[] GetValueSingleArray(int count)
        {
            float[] values = new float[count];
            Array.Copy(data, values, count);
            return values;
        }

        public Vector2[] GetValueVector2Array(int count)
        {
            Vector2[] values = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = new Vector2(data[i * components], data[i * components + 1]);
            }
            return values;
        }
    }

    public class EffectParameterCollection : List<EffectParameter>
    {
        /// <summary>
        /// The parameter of that name, or null where the effect has none.
        /// </summary>
        public EffectParameter this[string name]
        {
            get { return Find(parameter => parameter.Name == name); }
        }
    }

    public class EffectTechnique
    {
        private readonly string name;
        private readonly EffectPassCollection passes = new EffectPassCollection();

        internal EffectTechnique(string name, List<EffectPass> passes)
        {
            this.name = name;
            this.passes.AddRange(passes);
        }

        public string Name
        {
            get { return name; }
        }

        public EffectPassCollection Passes
        {
            get { return passes; }
        }
    }

    public class EffectTechniqueCollection : List<EffectTechnique>
    {
        /// <summary>
        /// The technique of that name, or null where the effect has none.
        /// </summary>
        public EffectTechnique this[string name]
        {
            get { return Find(technique => technique.Name == name); }
        }
    }

    public class EffectPassCollection : List<EffectPass>
    {
    }

    public class EffectPass
    {
        private readonly GraphicsDevice graphicsDevice;
        private readonly string name;

        internal EffectPass(GraphicsDevice graphicsDevice, string name)
        {
            this.graphicsDevice = graphicsDevice;
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Makes this pass the one that the device's draws are recorded with.
        /// </summary>
        public void Begin()
        {
            graphicsDevice.CurrentPass = this;
        }

        public void End()
        {
            graphicsDevice.CurrentPass = null;
        }
    }
}
