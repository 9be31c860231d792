/*
 * Describes one data repository: its id and path, plus callbacks for loading, getting, getting all
 * and updating its DATASET rows, each null until assigned.
 */
using System;
using System.Collections.Generic;

public class RepoInfo
{
    public int ID;
    public string Path;
    public Action<int, object> LoadCallback = null;
    public Func<int, object, List<DATASET> > GetCallback = null;
    public Func<int, List<DATASET>> GetAllCallback = null;
    public Action<int, object> UpdateCallback = null;
}
