/*
 * Copies one stream into another through a 32 KB buffer until Read returns 0. Neither stream is
 * rewound or closed.
 */
using System;
using System.IO;

namespace PrinoRia
{
    public class StreamHelper
    {
        public static void CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[32768];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
            }
        }
    }
}
