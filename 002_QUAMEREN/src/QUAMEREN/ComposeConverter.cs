using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace QUAMEREN
{
    /// <summary>
    /// Loads every IConverter export in the running assembly, along with its metadata, into
    /// QUAMERENPlugins.
    /// </summary>
    class ComposeConverter
    {
        CompositionContainer _container;

        [ImportMany]
        public Lazy<IConverter, IDictionary<string, object>>[] QUAMERENPlugins { get; set; }

        public void Compose()
        {
            var catalog = new AggregateCatalog();
            var QUAMERENCatalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());            
            catalog.Catalogs.Add(QUAMERENCatalog);

            _container = new CompositionContainer(catalog);

            // Fills QUAMERENPlugins; it stays null until Compose has run, and instances are
            // created only when Value is read.
            _container.ComposeParts(this);
        }

    }
}
