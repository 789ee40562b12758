/*
 * Checks that each plug-in instance keeps one Token object of its own. It also checks that the
 * import and export attributes read back the contract, load policy and cardinality a property
 * declares.
 */
using System;
using Microsoft.Maps.Plugins;
using Xunit;

namespace Microsoft.Maps.Tests
{
    public class PluginTests
    {
        class SamplePlugin : Plugin
        {
            [ImportSingle("Imported.Single", ImportLoadPolicy.AsynchronousOnDemand)]
            public virtual object Single { get; set; }

            [ImportMultiple("Imported.Multiple")]
            public object Multiple { get; set; }

            [ExportSingle("Exported.Single")]
            public object ExportedSingle { get; set; }

            [ExportMultiple("Exported.Multiple")]
            public object ExportedMultiple { get; set; }
        }

        class DerivedPlugin : SamplePlugin
        {
            /// <summary>
            /// Overrides Single without repeating its attribute, so the test can see whether the
            /// attribute is still found through the derived type.
            /// </summary>
            public override object Single { get; set; }
        }

        static T Read<T>(Type type, string property) where T : Attribute
        {
            // Passing true makes Attribute.GetCustomAttribute search the overridden base property
            // as well, which is how DerivedPlugin's Single yields the base attribute.
            return (T)Attribute.GetCustomAttribute(type.GetProperty(property), typeof(T), true);
        }

        [Fact]
        public void TokenIsOwnedByOnePluginInstance()
        {
            SamplePlugin plugin = new SamplePlugin();

            // Reading Token twice on one instance gives the same object; another instance gives a
            // different one.
            Assert.Same(plugin.Token, plugin.Token);
            Assert.NotSame(plugin.Token, new SamplePlugin().Token);
        }

        [Fact]
        public void AttributesKeepWhatThePluginDeclares()
        {
            ImportSingleAttribute single = Read<ImportSingleAttribute>(typeof(DerivedPlugin), "Single");
            Assert.Equal("Imported.Single", single.Contract);
            Assert.Equal(ImportLoadPolicy.AsynchronousOnDemand, single.LoadPolicy);
            // Declared with only a contract and a load policy, the import reads back
            // AllowZeroExports as false.
            Assert.False(single.AllowZeroExports);
            Assert.Equal(Cardinality.Single, single.Cardinality);

            ImportMultipleAttribute multiple = Read<ImportMultipleAttribute>(typeof(SamplePlugin), "Multiple");
            Assert.Equal("Imported.Multiple", multiple.Contract);
            Assert.Equal(Cardinality.Multiple, multiple.Cardinality);

            Assert.Equal(Cardinality.Single, Read<ExportSingleAttribute>(typeof(SamplePlugin), "ExportedSingle").Cardinality);
            ExportMultipleAttribute exported = Read<ExportMultipleAttribute>(typeof(SamplePlugin), "ExportedMultiple");
            Assert.Equal("Exported.Multiple", exported.Contract);
            Assert.Equal(Cardinality.Multiple, exported.Cardinality);
        }
    }
}
