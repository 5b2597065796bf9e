/*
 * Finds the sort handler registered for a search result's search kind and sort name, then hands it
 * the preparation and ordering of entity refs. With no matching handler, PrepareSort does nothing
 * and both Sort overloads return the input unchanged.
 */
using Briraria.Delo.Common;
using System.Collections.Concurrent;

namespace Briraria.Delo.Srch.AdditionalSort;

public class AdditionalSortService
{
    /// <summary>
    /// Maps a (search kind, sort name without the leading minus) pair to a handler type. Register
    /// overwrites an existing pair, and each service gets its own new instance.
    /// </summary>
    private static readonly Dictionary<(string srchKind, string sort), Type> Handlers = new();
    private readonly IAdditionalSortHandler _currentSortHandler;
    private readonly SrchResult _srch;

    public AdditionalSortService(SrchResult srch)
    {
        _srch = srch;

        // A leading '-' marks descending order: SSort "-date" sets isDescending to true and looks
        // up the name "date".
        var isDescending = _srch.SSort.StartsWith('-');

        if (Handlers.TryGetValue((_srch.CurrentView.SRCH_KIND_NAME, _srch.SSort.TrimStart('-')), out var type))
        {
            // Activator needs a parameterless constructor on the handler type. Init runs here,
            // before PrepareSort or Execute can be called.
            _currentSortHandler = (IAdditionalSortHandler)Activator.CreateInstance(type);
            _currentSortHandler.Init(_srch, isDescending);
        }
    }

    public static void Register<T>(string kind, string sort) where T : IAdditionalSortHandler
    {
        Handlers[(kind, sort)] = typeof(T);
    }

    public void PrepareSort()
    {
        if (_currentSortHandler == null)
            return;
        _currentSortHandler.PrepareSort();
    }

    public List<EntityBaseRef> Sort(List<EntityBaseRef> entityRefs)
    {
        // Sorting is skipped when the handler prepares data and the search found zero records.
        if (_currentSortHandler == null
            || (IsEnabledPrepareData() && _srch.Args.TotalRecords == 0))
            return entityRefs;

        return _currentSortHandler.Execute(entityRefs);
    }

    public List<EntityBase> Sort(List<EntityBase> entities)
    {
        if (_currentSortHandler == null
            || (IsEnabledPrepareData() && _srch.Args.TotalRecords == 0))
            return entities;
        var sortedEntityRefs =
            _currentSortHandler.Execute(entities.Select(x => x.Ref).ToList());
        // Entities are loaded again from the sorted refs rather than reordered in place.
        return EntityHelper.Load<EntityBase>(sortedEntityRefs).ToList();
    }


    public bool IsEnabledPrepareData()
    {
        return _currentSortHandler == null || _currentSortHandler.IsEnabledPrepareData();
    }
}

public interface IAdditionalSortHandler
{
    void Init(SrchResult srchResult, bool isDescending);
    void PrepareSort();
    List<EntityBaseRef> Execute(List<EntityBaseRef> entities);

    /// <summary>
    /// Default interface method: a handler that doesn't override it counts as preparing data.
    /// </summary>
    bool IsEnabledPrepareData()
    {
        return true;
    }
}
