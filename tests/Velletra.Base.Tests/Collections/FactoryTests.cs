/*
 * Checks that GenericFactorySet picks up shape types from the test assembly and that factories
 * build a new object on each call.
 */
using System;
using System.ComponentModel;
using Velletra.Base.Collections;
using Xunit;

namespace Velletra.Base.Tests.Collections
{
    public interface IFactoryShape : ICloneable { string Name { get; set; } }

    public class FactoryCircle : IFactoryShape
    {
        public string Name { get; set; } = "circle";
        public object Clone() => new FactoryCircle { Name = Name };
    }

    [Browsable(false)]
    public class FactoryHiddenShape : FactoryCircle { }

    public class FactorySizedShape : FactoryCircle { public FactorySizedShape(int size) { } }

    public class FactoryTests
    {
        [Fact]
        public void FactorySetBuiltFromAnAssemblyGeneratesInstances()
        {
            var set = new GenericFactorySet<IFactoryShape>();
            set.InsertCloneFactoriesFromTypesInAssembly(typeof(FactoryTests).Assembly);
            // Of the three concrete shapes here, only FactoryCircle is expected to yield a
            // factory; the others differ by the Browsable(false) attribute and by having no
            // parameterless constructor.
            var factory = Assert.Single(set.Factories);
            Assert.IsType<FactoryCircle>(factory.Generate());
            Assert.NotSame(factory.Generate(), factory.Generate());
            Assert.IsType<FactoryCircle>(new ConstructorFactory<IFactoryShape, FactoryCircle>().Generate());
            // A DelegatedParameteredFactory made without a delegate returns null.
            Assert.Null(new DelegatedParameteredFactory<string, int>().Generate(5));
        }
    }
}
