/*
 * Exception for failed asset loads, combining a message with the source url in its text.
 */
using System;

namespace GalnoVo.Assets
{
    using JetBrains.Annotations;
    
    public sealed class AssetLoaderException : Exception
    {
        /// <summary>
        /// A null message leaves only " while loading from '&lt;url&gt;'" in the text.
        /// </summary>
        public AssetLoaderException([CanBeNull] string message, string url) : 
            base ($"{message} while loading from '{url}'")
        {
        }
    }
}
