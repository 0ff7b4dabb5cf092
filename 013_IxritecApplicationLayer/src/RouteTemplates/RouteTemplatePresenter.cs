/*
 * Wraps the user's business-layer route template collection in application-layer RouteTemplate
 * objects, keeps one list of them, and reports changes to that list through added and removed
 * events that carry list indexes. Collection work runs inside CustomTaskScheduler.Schedule, and
 * the collection itself is fetched on first use and then cached. Every wrapper handed out has four
 * event handlers and two delegates hooked, which let it remove itself or reload the collection.
 * These are unhooked when the list is rebuilt, when a template is removed or reverted unsaved, or
 * on Dispose. After each load, save or revert, every listed wrapper is pointed at the freshly
 * loaded business object with the same internal id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.RouteTemplates;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.RouteTemplates
{
  public class RouteTemplatePresenter : IDisposable
  {
    /// <summary>
    /// Filled on first access through the RouteTemplateCollection property and reused afterwards.
    /// </summary>
    private RouteTemplateCollection _collection;

    /// <summary>
    /// Reads user.BlUser.RouteTemplates only when first called, not at construction.
    /// </summary>
    private readonly Func<RouteTemplateCollection> _getRouteTemplateCollectionFunc;

    /// <summary>
    /// Wrappers from the last GetRouteTemplatesAsync call, in collection order. It is null until
    /// that call, and event indexes refer to positions in this list.
    /// </summary>
    private List<RouteTemplate> _routeTemplates;

    internal RouteTemplatePresenter(User user)
    {
      _getRouteTemplateCollectionFunc = () => user.BlUser.RouteTemplates;
    }

    public event EventHandler<CollectionItemAddEventArgs<RouteTemplate>> RouteTemplateAdded;

    public event EventHandler<CollectionItemRemoveEventArgs<RouteTemplate>> RouteTemplateRemoved;

    /// <summary>
    /// The new template is not put in the list and raises no added event here.
    /// HandleRouteTemplateOnSaved inserts it at its sorted position once it is saved.
    /// </summary>
    public async Task<RouteTemplate> CreateNewRouteTemplateAsync()
    {
      RouteTemplate template = null;

      await CustomTaskScheduler.Schedule(() =>
      {
        if (!RouteTemplateCollection.IsLoaded)
        {
          RouteTemplateCollection.LoadItems();
        }

        template = new RouteTemplate(RouteTemplateCollection.AddRouteTemplate());
      });

      HookEventsAndActions(template);
      return template;
    }

    /// <summary>
    /// Each call reloads the collection and builds a fresh list of wrappers. The previous wrappers
    /// are unhooked first, so they no longer raise events into this presenter.
    /// </summary>
    public async Task<CollectionPresenter<RouteTemplate>> GetRouteTemplatesAsync()
    {
      if (_routeTemplates != null)
      {
        foreach (var item in _routeTemplates)
        {
          UnhookEventsAndActions(item);
        }
      }

      // The list reference is replaced before the load. A save handler that captured the old list
      // sees the change and leaves the new one alone.
      _routeTemplates = new List<RouteTemplate>();
      await CustomTaskScheduler.Schedule(() =>
      {
        RouteTemplateCollection.LoadItems();
        foreach (var item in RouteTemplateCollection)
        {
          var routeTemplate = new RouteTemplate(item);
          HookEventsAndActions(routeTemplate);
          _routeTemplates.Add(routeTemplate);
        }
      });

      return new CollectionPresenter<RouteTemplate>(_routeTemplates);
    }

    public void Dispose()
    {
      if (_routeTemplates != null)
      {
        foreach (var routeTemplate in _routeTemplates)
        {
          UnhookEventsAndActions(routeTemplate);
        }
      }
    }

    /// <summary>
    /// Reads the static ActivityTypePossibleValues inside the scheduler, then fetches its values
    /// after the scheduled work has finished.
    /// </summary>
    public async Task<CollectionPresenter<CodelistItem>> GetActivityTypePossibleValuesAsync()
    {
      CodelistItemCollection codelistItemCollection = null;

      await CustomTaskScheduler.Schedule(() =>
      {
        codelistItemCollection = Ixritec.BusinessLayer.RouteTemplates.RouteTemplateItem.ActivityTypePossibleValues;
      });

      return await codelistItemCollection.GetCodelistValuesAsync();
    }

    protected virtual void OnRouteTemplateRemoved(RouteTemplate routeTemplate, int index)
    {
      RouteTemplateRemoved?.Invoke(this, new CollectionItemRemoveEventArgs<RouteTemplate>(routeTemplate, index));
    }

    protected virtual void OnRouteTemplateAdded(RouteTemplate template, int index)
    {
      RouteTemplateAdded?.Invoke(this, new CollectionItemAddEventArgs<RouteTemplate>(template, index));
    }

    /// <summary>
    /// Runs when a wrapper raises Removed. It unhooks first, so the wrapper raises nothing more
    /// here, and then drops it from the list.
    /// </summary>
    private void HandleRouteTemplateOnRemoved(object sender, EventArgs e)
    {
      var routeTemplate = (RouteTemplate)sender;
      UnhookEventsAndActions(routeTemplate);
      RemoveRouteTemplate(routeTemplate);
    }

    private void RemoveRouteTemplate(RouteTemplate template)
    {
      int index = _routeTemplates?.IndexOf(template) ?? -1;
      // Templates missing from the list, such as unsaved new ones, or any template before the
      // list is first read, raise no removal event.
      if (index != -1)
      {
        _routeTemplates.Remove(template);
        OnRouteTemplateRemoved(template, index);
      }
    }

    /// <summary>
    /// RemoveAction and RefreshCollection each capture this template, so each wrapper acts only on
    /// its own business object.
    /// </summary>
    private void HookEventsAndActions(RouteTemplate template)
    {
      template.Removed += HandleRouteTemplateOnRemoved;
      template.Saved += HandleRouteTemplateOnSaved;
      template.Copied += HandleRouteTemplateOnCopied;
      template.Reverted += HandleRouteTemplateOnReverted;
      template.RemoveAction = () => RemoveRouteTemplateFromCollection(template);
      template.RefreshCollection = () => RefreshCollection(template);
    }

    /// <summary>
    /// Reloads the collection, points this template at its reloaded object, and then repoints all
    /// listed wrappers. First throws if no loaded item has the template's internal id.
    /// </summary>
    private Task RefreshCollection(RouteTemplate template)
    {
      return CustomTaskScheduler.Schedule(() =>
      {
        RouteTemplateCollection.LoadItems();
        template.RouteTemplateBl = RouteTemplateCollection
          .First(x => x.RouteTemplateInternalId == template.RouteTemplateInternalId);
        ReassignBlObjects();
      });
    }

    /// <summary>
    /// Clears the delegates as well, so a detached wrapper can no longer call back into the
    /// presenter.
    /// </summary>
    private void UnhookEventsAndActions(RouteTemplate template)
    {
      template.Removed -= HandleRouteTemplateOnRemoved;
      template.Saved -= HandleRouteTemplateOnSaved;
      template.Copied -= HandleRouteTemplateOnCopied;
      template.Reverted -= HandleRouteTemplateOnReverted;
      template.RemoveAction = null;
      template.RefreshCollection = null;
    }

    /// <summary>
    /// A null internal id means the template was never saved. Its business object is dropped from
    /// the collection and the wrapper is detached. It is not in the list, so no removal event
    /// fires. Otherwise the collection is reloaded and the wrappers are repointed.
    /// </summary>
    private async void HandleRouteTemplateOnReverted(object sender, EventArgs e)
    {
      var template = (RouteTemplate)sender;

      await CustomTaskScheduler.Schedule(
        () =>
        {
          if (template.RouteTemplateInternalId == null)
          {
            RouteTemplateCollection.RemoveRouteTemplate(template.RouteTemplateBl);
            UnhookEventsAndActions(template);
            return;
          }

          RouteTemplateCollection.LoadItems();
          ReassignBlObjects();
        });
    }

    /// <summary>
    /// A copy arrives as a new wrapper and is hooked like the others. It joins the list only when
    /// it is saved.
    /// </summary>
    private void HandleRouteTemplateOnCopied(object sender, RouteTemplate template)
    {
      HookEventsAndActions(template);
    }

    private async void HandleRouteTemplateOnSaved(object sender, EventArgs e)
    {
      var template = (RouteTemplate)sender;
      // Index before saving. It is -1 when the template is not yet in the list, such as a newly
      // created one, or when no list has been read yet.
      var routeTemplates = _routeTemplates;
      // The list reference is captured before the awaits, so a rebuild during the save can be
      // detected afterwards.
      int oldIndex = routeTemplates?.IndexOf(template) ?? -1;
      int newIndex = oldIndex;

      // find out if a new index should be applied since items are sorted in the collection
      await CustomTaskScheduler.Schedule(() =>
      {
        RouteTemplateCollection.LoadItems();
        newIndex = GetNewIndex(template);
      });

      // The collection is sorted, so a save can move a template. Remove and re-insert raise
      // removed and added events with the right indexes. For a new template the removal is skipped
      // and only the add fires. A list GetRouteTemplatesAsync has replaced meanwhile is loaded
      // with the saved template already and is left as it is, and with no list read there is
      // nothing to move.
      if (oldIndex != newIndex && routeTemplates != null && routeTemplates == _routeTemplates)
      {
        RemoveRouteTemplate(template);
        AddRouteTemplate(template, newIndex);
      }

      await CustomTaskScheduler.Schedule(ReassignBlObjects);
    }

    /// <summary>
    /// GetNewIndex scans the loaded collection by internal id and returns -1 when nothing matches.
    /// For example, with ids [5, 9, 12] and template id 12, the result is 2.
    /// </summary>
    [SchedulerInvocationRequired]
    private int GetNewIndex(RouteTemplate template)
    {
      int tempNewIndex = -1;

      for (int i = 0; i < RouteTemplateCollection.Count(); i++)
      {
        if (RouteTemplateCollection.GetRouteTemplateAtIndex(i).RouteTemplateInternalId ==
            template.RouteTemplateInternalId)
        {
          tempNewIndex = i;
          break;
        }
      }

      return tempNewIndex;
    }

    /// <summary>
    /// Every listed wrapper is matched by internal id. First throws if one of them is no longer in
    /// the reloaded collection.
    /// </summary>
    [SchedulerInvocationRequired]
    private void ReassignBlObjects()
    {
      // Before the list is first read there are no wrappers to point anywhere.
      foreach (var routeTemplate in _routeTemplates ?? Enumerable.Empty<RouteTemplate>())
      {
        routeTemplate.RouteTemplateBl = RouteTemplateCollection
          .First(x => x.RouteTemplateInternalId == routeTemplate.RouteTemplateInternalId);
      }
    }

    private RouteTemplateCollection RouteTemplateCollection =>
      _collection ?? (_collection = _getRouteTemplateCollectionFunc());

    /// <summary>
    /// newIndex must lie between 0 and the list's count, or Insert throws.
    /// </summary>
    private void AddRouteTemplate(RouteTemplate template, int newIndex)
    {
      _routeTemplates.Insert(newIndex, template);
      OnRouteTemplateAdded(template, newIndex);
    }

    /// <summary>
    /// Removes only the business object from the collection. The wrapper list is not changed here.
    /// </summary>
    private Task RemoveRouteTemplateFromCollection(RouteTemplate template)
    {
      return CustomTaskScheduler.Schedule(() =>
        RouteTemplateCollection.RemoveRouteTemplate(template.RouteTemplateBl));
    }
  }
}
