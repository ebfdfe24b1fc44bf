using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using QUAMEREN;


namespace QUAMEREN
{
    /// <summary>
    /// Loads every IStatusConverter export in the running assembly, along with its metadata, into
    /// QUAMERENPlugins.
    /// </summary>
    class ComposeStatusConverter
    {
        CompositionContainer _container;

        [ImportMany]
        public Lazy<IStatusConverter, IDictionary<string, object>>[] QUAMERENPlugins { get; set; }

        public void Compose()
        {
            var catalog = new AggregateCatalog();
            var QUAMERENCatalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            catalog.Catalogs.Add(QUAMERENCatalog);

            _container = new CompositionContainer(catalog);

            // Fills QUAMERENPlugins; before Compose the array is null, and a converter is only
            // instantiated when Value is read.
            _container.ComposeParts(this);
        }
    }
}
