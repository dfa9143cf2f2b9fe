/*
 * Manages keyed subdirectories under Application.temporaryCachePath, each holding the files of one
 * cached item. A child counts as ready once an empty marker file exists in it, and both
 * FindReadyChild and Child.ready test for that file. An in-memory count of top-level children,
 * seeded from the directories on disk, is compared with capacity to refuse new children. Creation
 * and deletion update that count under a lock.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Unity.Ads
{
  internal class DiskCache
  {
    /// <summary>
    /// With this default, a sixth top-level child is refused until one is deleted.
    /// </summary>
    public const int kDefaultCapacity = 5;
    private const string kReadyFileName = "__READY__";

    private readonly string m_DirectoryName;
    /// <summary>
    /// Raised only by CreateChild and lowered only when DeleteChild actually removes a directory;
    /// GetChild and nested children never change it.
    /// </summary>
    private int m_ChildrenCount;
    private readonly object m_Lock = new object();

    public DiskCache(string directoryName, bool deleteDirectory)
    {
      capacity = kDefaultCapacity;
      m_DirectoryName = Path.Combine(Application.temporaryCachePath, directoryName);
      if (Directory.Exists(m_DirectoryName))
      {
        if (deleteDirectory)
        {
          // Remove all existing files and sub-directories.
          Directory.Delete(m_DirectoryName, recursive: true);
          Directory.CreateDirectory(m_DirectoryName);
        }
      }
      else
        Directory.CreateDirectory(m_DirectoryName);

      // Without deletion, leftover child directories count toward capacity from the start.
      m_ChildrenCount = Directory.GetDirectories(m_DirectoryName).Length;
    }

    public int capacity { get; set; }
    public bool empty { get { return m_ChildrenCount == 0; } }
    /// <summary>
    /// For example, with 5 children and capacity lowered to 3, this stays true until three children
    /// are deleted.
    /// </summary>
    public bool full { get { return m_ChildrenCount >= capacity; } }

    public bool ChildExists(string key)
    {
      var directoryName = Path.Combine(m_DirectoryName, key);
      return Directory.Exists(directoryName);
    }

    /// <summary>
    /// Returns null when full but throws for an existing key; the directory itself is made by the
    /// Child constructor.
    /// </summary>
    public Child CreateChild(string key)
    {
      lock (m_Lock)
      {
        if (full)
          return null;

        var directoryName = Path.Combine(m_DirectoryName, key);
        if (Directory.Exists(directoryName))
          throw new InvalidOperationException("Child already exists: " + directoryName);

        m_ChildrenCount++;
        return new Child(key, directoryName);
      }
    }

    public Child GetChild(string key)
    {
      var directoryName = Path.Combine(m_DirectoryName, key);
      // Each call returns a fresh handle; the constructor's CreateDirectory does nothing to a
      // directory that already exists.
      return Directory.Exists(directoryName) ? new Child(key, directoryName) : null;
    }

    /// <summary>
    /// Finds the child cache that has the given search pattern in its key
    /// and which is marked as ready for display.
    /// </summary>
    /// <returns>A child cache that has been marked as ready, <c>null</c> otherwise.</returns>
    /// <param name="searchPattern">The search pattern in to match against child directory names.</param>
    public Child FindReadyChild(string searchPattern)
    {
      // The pattern uses Directory.GetDirectories wildcards, and the first ready match is returned
      // in whatever order the file system lists directories.
      foreach (var directoryName in Directory.GetDirectories(m_DirectoryName, searchPattern))
      {
        var readyFileName = Path.Combine(directoryName, kReadyFileName);
        if (File.Exists(readyFileName))
          return new Child(Path.GetFileName(directoryName), directoryName);
      }
      return null;
    }

    public void DeleteChild(Child child)
    {
      lock (m_Lock)
      {
        // The disk cache could have been already trimmed and the
        // child folder deleted from the disk. Return from here in this case
        // since the child folder has been already deleted.
        if (!Directory.Exists(child.directoryName))
          return;

        // Counted down only after a real delete, so deleting the same child twice decrements once.
        Directory.Delete(child.directoryName, recursive: true);
        m_ChildrenCount--;
      }
    }

    /// <summary>
    /// Lightweight handle on one directory; building one always creates the directory on disk.
    /// </summary>
    internal class Child
    {
      private string m_ReadyFileName;

      public Child(string key, string directoryName)
      {
        this.key = key;
        this.directoryName = directoryName;
        Directory.CreateDirectory(this.directoryName);
        m_ReadyFileName = Path.Combine(this.directoryName, kReadyFileName);
      }

      public string key { get; private set; }
      public bool ready { get { return File.Exists(m_ReadyFileName); } }
      public string directoryName { get; private set; }

      public void PutData(string name, byte[] data, long length)
      {
        if (ready)
          throw new InvalidOperationException("Put data not allowed when cache is ready: " + key);

        // The check exists because FileStream.Write takes an int count; only the first length
        // bytes of data are written.
        if (length > int.MaxValue)
          throw new ArgumentException("Length too large", "length");

        var fileName = Path.Combine(directoryName, name);
        // File.Create overwrites any earlier file of the same name.
        using (var fileStream = File.Create(fileName))
          fileStream.Write(data, 0, Convert.ToInt32(length));
      }

      public byte[] GetData(string name)
      {
        var fileName = Path.Combine(directoryName, name);
        var fileInfo = new FileInfo(fileName);
        // Allocates the buffer from the file's size on disk and reads the whole file in one call.
        var length = (int)fileInfo.Length;
        var data = new byte[length];
        using (var fileStream = File.OpenRead(fileName))
          fileStream.Read(data, 0, length);
        return data;
      }

      /// <summary>
      /// Nested children are not tracked by the outer capacity count.
      /// </summary>
      public Child CreateChild(string key)
      {
        if (ready)
          throw new InvalidOperationException("Create child not allowed when cache is ready: " + this.key);

        var directoryName = Path.Combine(this.directoryName, key);
        return new Child(key, directoryName);
      }

      public Child GetChild(string key)
      {
        var directoryName = Path.Combine(this.directoryName, key);
        return Directory.Exists(directoryName) ? new Child(key, directoryName) : null;
      }

      public void MarkAsReady()
      {
        // FileMode.CreateNew throws if the marker already exists, so a child can be marked ready
        // only once.
        using (new FileStream(m_ReadyFileName, FileMode.CreateNew))
        { }
      }

      public override string ToString()
      {
        return directoryName;
      }
    }
  }
}
