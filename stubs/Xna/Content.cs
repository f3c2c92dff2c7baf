// Stand-in for the XNA Framework 3.1 content pipeline: assets are read as they are from
// RootDirectory under the program's own folder, not from compiled .xnb files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message)
        { }
    }

    public class ContentManager
    {
        private readonly Dictionary<string, object> _loadedAssets = new Dictionary<string, object>();

        public string RootDirectory { get; set; } = "";

        internal ContentManager()
        { }

        /// <summary>
        /// Loads the file named assetName (with any extension) once and hands out the same object
        /// until Unload. A SpriteFont is read from its sprite-font description.
        /// </summary>
        public T Load<T>(string assetName)
        {
            if (_loadedAssets.TryGetValue(assetName, out object asset))
                return (T)asset;
            string folder = Path.Combine(AppContext.BaseDirectory, RootDirectory);
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, assetName + ".*").FirstOrDefault() : null;
            if (file == null)
                throw new ContentLoadException("File not found: " + Path.Combine(folder, assetName));
            if (typeof(T) != typeof(SpriteFont))
                throw new ContentLoadException("No reader for assets of type " + typeof(T).Name);
            asset = new SpriteFont(file);
            _loadedAssets[assetName] = asset;
            return (T)asset;
        }

        public void Unload() { _loadedAssets.Clear(); }
    }
}
