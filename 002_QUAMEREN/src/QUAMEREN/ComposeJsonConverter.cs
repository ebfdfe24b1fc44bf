using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using QUAMEREN;

namespace QUAMEREN
{
    /// <summary>
    /// Loads every IJsonConverter export in the running assembly, along with its metadata, into
    /// QUAMERENPlugins.
    /// </summary>
    class ComposeJsonConverter
    {
        CompositionContainer _container;

        [ImportMany]
        public Lazy<IJsonConverter, IDictionary<string, object>>[] QUAMERENPlugins { get; set; }

        public void Compose()
        {
            var catalog = new AggregateCatalog();
            var QUAMERENCatalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            catalog.Catalogs.Add(QUAMERENCatalog);

            _container = new CompositionContainer(catalog);

            // Fills QUAMERENPlugins; until this runs the array is null, and each converter is
            // built on first Value access.
            _container.ComposeParts(this);
        }
    }
}
