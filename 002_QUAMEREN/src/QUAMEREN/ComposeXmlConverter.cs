using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace QUAMEREN
{
    /// <summary>
    /// Loads every IXmlConverter export in the running assembly, along with its metadata, into
    /// QUAMERENPlugins.
    /// </summary>
    class ComposeXmlConverter
    {
        CompositionContainer _container;

        [ImportMany]
        public Lazy<IXmlConverter, IDictionary<string, object>>[] QUAMERENPlugins { get; set; }

        public void Compose()
        {
            var catalog = new AggregateCatalog();
            var QUAMERENCatalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            catalog.Catalogs.Add(QUAMERENCatalog);

            _container = new CompositionContainer(catalog);

            // Fills QUAMERENPlugins; it is null before Compose, and converters are created lazily
            // when Value is first read.
            _container.ComposeParts(this);
        }
    }
}
