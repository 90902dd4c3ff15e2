using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Effects;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Shows the element in shades of grey. The pixel shader is kept here as its compiled ps_2_0
    /// tokens, so no shader file and no shader compiler are needed. Its source:
    ///     ps_2_0
    ///     def c0, 0.299, 0.587, 0.114, 0      (luminance weights)
    ///     dcl t0.xy
    ///     dcl_2d s0
    ///     texld r0, t0, s0
    ///     dp3 r0.xyz, r0, c0
    ///     mov oC0, r0
    /// </summary>
    public class GrayscaleEffect : ShaderEffect
    {
        private static readonly uint[] kShaderTokens =
        {
            0xFFFF0200,                                                             // ps_2_0
            0x05000051, 0xA00F0000, 0x3E991687, 0x3F1645A2, 0x3DE978D5, 0x00000000, // def c0, ...
            0x0200001F, 0x80000000, 0xB0030000,                                     // dcl t0.xy
            0x0200001F, 0x90000000, 0xA00F0800,                                     // dcl_2d s0
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,                         // texld r0, t0, s0
            0x03000008, 0x80070000, 0x80E40000, 0xA0E40000,                         // dp3 r0.xyz, r0, c0
            0x02000001, 0x800F0800, 0x80E40000,                                     // mov oC0, r0
            0x0000FFFF                                                              // end
        };

        /// <summary>
        /// Sampler s0: the rendered element itself.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleEffect), 0);

        public GrayscaleEffect()
        {
            var bytes = new byte[kShaderTokens.Length * sizeof(uint)];
            Buffer.BlockCopy(kShaderTokens, 0, bytes, 0, bytes.Length);
            PixelShader = new PixelShader();
            PixelShader.SetStreamSource(new MemoryStream(bytes));
            UpdateShaderValue(InputProperty);
        }
    }
}
