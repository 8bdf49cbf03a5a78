/*
 * Contract for storing named streams, listing entries under a path, and flushing.
 */
using System.Collections.Generic;
using System.IO;

internal interface IStreamStore
{
    void Flush();
    void SaveStream(string name, Stream stream);
    IEnumerable<string> ListEntries(string path);
}
