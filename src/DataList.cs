using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Abstract list of data that can save, read and erase itself
/// </summary>
public abstract class DataList<T> : ScriptableObject
{

    /// <summary>
    /// The folder path under persistentDataPath; it is set by setPath.
    /// </summary>
    string fullDirectoryPath;
    /// <summary>
    /// The keys are the file names. Values are cached only when storeObjects is true, otherwise
    /// they are default.
    /// </summary>
    protected Dictionary<string, T> fileNames;
    bool storeObjects;

    protected abstract T read(Stream s);

    protected abstract void write(Stream s, T t);

    protected DataList()
    {

    }

    /// <summary>
    /// Sets the folder where in data should be placed.
    /// </summary>
    /// <param name="directoryPath">Directory path.</param>
    ///storeObjects is true if objects will be read once and stored in this list and false if objects will be readden every time required.
    public void setPath(string directoryPath, bool storeObjects = false)
    {
        this.storeObjects = storeObjects;
        this.fullDirectoryPath = System.IO.Path.Combine(Application.persistentDataPath, directoryPath);
        if (!Directory.Exists(fullDirectoryPath))
        {
            Directory.CreateDirectory(fullDirectoryPath);
        }
        this.fileNames = new Dictionary<string, T>();
        if(storeObjects)
        {
            var files = Directory.GetFiles(fullDirectoryPath);
            foreach(var file in files)
            {
                string fileName = new FileInfo(file).Name;
                fileNames.Add(fileName, getFromFile(fileName));
            }
        }else
        {
            var files = Directory.GetFiles(fullDirectoryPath);
            foreach(var file in files)
            {
                fileNames.Add(new FileInfo(file).Name, default(T));
            }
        }
    }

    public static void clearAll(string directoryPath)
    {
        string p = Path.Combine(Application.persistentDataPath, directoryPath);
        // Deletes recursively and throws if the folder does not exist.
        Directory.Delete(p, true);
    }

    FileStream getFileStream(string filename)
    {
        // OpenOrCreate makes the file when a new name is saved.
        return new FileStream(Path.Combine(fullDirectoryPath, filename), FileMode.OpenOrCreate);
    }

    T getFromFile(string objectName)
    {
        using (var stream = getFileStream(objectName))
        {
            return read(stream);
        }
    }

    /// <summary>
    /// Reads T object from data.
    /// </summary>
    /// <returns>The object.</returns>
    /// <param name="objectName">Object name.</param>
    /// <param name="defaultValue">Default value.</param>
    public T getObject(string objectName, T defaultValue = default(T))
    {
        if (storeObjects)
        {
            T val;
            if (fileNames.TryGetValue(objectName, out val))
            {
                return val;
            }
            else
            {
                return defaultValue;
            }
        }
        else
        {
            return fileNames.ContainsKey(objectName) ? getFromFile(objectName) : defaultValue;
        }
    }

    /// <summary>
    /// Replaces what the file held before.
    /// </summary>
    public void saveObject(string objectName, T obj)
    {
        fileNames[objectName] = storeObjects ? obj : default(T);
        using (var stream = getFileStream(objectName))
        {
            stream.SetLength(0);
            write(stream, obj);
        }
    }

    /// <summary>
    /// Deletes the data.
    /// </summary>
    /// <returns><c>true</c>, if data was deleted, <c>false</c> otherwise.</returns>
    /// <param name="objectName">Object name.</param>
    public bool deleteObject(string objectName)
    {
        // Only names known to the list are deleted, and the file is removed only when the name was
        // listed.
        if (fileNames.Remove(objectName))
        {
            File.Delete(Path.Combine(fullDirectoryPath, objectName));
            return true;
        }
        return false;
    }

    public string[] getAllObjects()
    {
        return fileNames.Keys.ToArray();
    }
}
