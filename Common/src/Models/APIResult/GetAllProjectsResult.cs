/*
 * Converts the project and group tree between the JSON models and the gRPC message types in both
 * directions, and can flatten each project's group tree into a list. Groups nest through
 * Childrens. Each conversion walks the tree with an explicit stack of (source, target) pairs: it
 * creates each child target when the parent is visited and fills the child's fields when the pair
 * is popped, so sibling order follows the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Rpc.Grpc.Device;
using Common.Utils;
using Newtonsoft.Json;

namespace Common.Models.APIResult {
    public class GetAllProjectsResult {

        [JsonProperty("list")]
        public Project[]    List    { get; set; }

        [JsonProperty("total")]
        public long         Total   { get; set; }

    }

    public class Project {

        [JsonProperty("id")]
        public long         Id          { get; set; }

        [JsonProperty("projectName")]
        public string       ProjectName { get; set; }

        /// <summary>
        /// Starts empty, but unlike Childrens a JSON null here replaces the default with null, and
        /// MergeGroupToList then throws at Reverse().
        /// </summary>
        [JsonProperty("groupList")]
        public Group[]      GroupList   { get; set; } = Array.Empty<Group>();
    }

    public class Group {

        [JsonProperty("id")]
        public long         Id          { get; set; }

        [JsonProperty("title")]
        public string       Title       { get; set; }

        [JsonProperty("projectId")]
        public long         ProjectId   { get; set; }

        [JsonProperty("projectName")]
        public string       ProjectName { get; set; }
        /// <summary>
        /// NullValueHandling.Ignore keeps the empty default when the key is null or missing, so the
        /// tree walks can call Any() and Reverse() on it.
        /// </summary>
        [JsonProperty("childrens", NullValueHandling = NullValueHandling.Ignore)]
        public Group[]      Childrens   { get; set; } = Array.Empty<Group>();

        /// <summary>
        /// Returns Title unchanged.
        /// </summary>
        [JsonIgnore]
        public  string      FullTitle   => Title;
        /// <summary>
        /// Not serialized, and not assigned by any method of GetAllProjectsResultExtension.
        /// </summary>
        [JsonIgnore]
        public Group        Parent      { get; set; }
    }

    public static class GetAllProjectsResultExtension
    {
        /// <summary>
        /// Builds one Project per RPC project and converts its groups with the Group FromRpc
        /// overload. Only List is filled, so Total stays 0.
        /// </summary>
        public static GetAllProjectsResult FromRpc(this CloudApi_GetAllProjectsResult rpc)
        {
            return new GetAllProjectsResult
                   {
                        List    = rpc.Projects
                                     .Select(i => new Project
                                                  {
                                                      Id            = i.Id,
                                                      ProjectName   = i.ProjectName,
                                                      GroupList     = i.Groups
                                                                       .Select(a => a.FromRpc())
                                                                       .ToArray(),
                                                  })
                                     .ToArray()
                   };
        }
        /// <summary>
        /// Copies each project's id, name and group trees into a new RPC result; Total is not
        /// copied. The ForEach results are enumerated by the trailing Count() calls, whose numbers
        /// are discarded.
        /// </summary>
        public static CloudApi_GetAllProjectsResult ToRpc(this GetAllProjectsResult api)
        {
            var result = new CloudApi_GetAllProjectsResult();

            api.List.ForEach(i =>
                                  {
                                      var _rpcProject   = new CloudApi_GetAllProjectsProject
                                                          {
                                                              Id            = i.Id,
                                                              ProjectName   = i.ProjectName,
                                                          };
                                      i.GroupList.ForEach(a => _rpcProject.Groups.Add(a.ToRpc())).Count();
                                      result.Projects.Add(_rpcProject);
                                  }).Count();

            return result;
        }

        /// <summary>
        /// Replaces each project's GroupList in place with its flattened tree and returns the same
        /// instance. For example, roots A (with children A1 and A2) and B give A, A1, A2, B.
        /// Flattened groups keep their Childrens arrays, so a group appears both in the list and
        /// under its parent.
        /// </summary>
        public static GetAllProjectsResult MergeGroupToList(this GetAllProjectsResult api)
        {
            // Flattens each group tree depth-first, parents before children; groups are pushed
            // in reverse so they are popped in source order.
            Group[] _MegrgeGroup(Project g)
            {
                // Thrown for a null entry in api.List.
                if (g == null)
                {
                    throw new ArgumentNullException(nameof(g));
                }

                var list    = new List<Group>();
                var q       = new Stack<Group>();

                g.GroupList.Reverse().ForEach(i => q.Push(i)).Count();

                while (q.Any())
                {
                    var item = q.Pop();
                    list.Add(item);
                    item.Childrens.Reverse().ForEach(i => q.Push(i)).Count();
                }

                return list.ToArray();
            }

            foreach (var p in api.List)
            {
                p.GroupList = _MegrgeGroup(p);
            }

            return api;
        }

        /// <summary>
        /// Each RPC child gets an empty Group, which is added to the parent's Childrens in RPC
        /// order and pushed with that child; its fields are filled when the pair is popped. Popping
        /// visits the last child first, but this does not change array order. An RPC group without
        /// children keeps the empty default array.
        /// </summary>
        internal static Group FromRpc(this CloudApi_GetAllProjectsGroup g) 
        {
            if (g == null)
            {
                throw new ArgumentNullException(nameof(g));
            }
            
            var q = new Stack<(CloudApi_GetAllProjectsGroup, Group)>();

            var result     = new Group();

            q.Push((g, result));

            while (q.Any())
            {
                var (_eg, _g)  = q.Pop();

                if (_eg.Childrens.Any())
                {
                    var _list = new List<Group>();
                    _eg.Childrens.ForEach(i => 
                                          {
                                              var _h     = new Group();
                                              _list.Add(_h);
                                              q.Push((i, _h));
                                          }).Count();
                    _g.Childrens  = _list.ToArray();
                }

                _g.Id           = _eg.Id;
                _g.Title        = _eg.Title;
                _g.ProjectId    = _eg.ProjectId;
                _g.ProjectName  = _eg.ProjectName;
            }

            return result;
        }

        /// <summary>
        /// Walks the same way in the opposite direction: each child target is appended to the
        /// parent's RPC Childrens before it is pushed, so RPC child order matches the model. A
        /// model group whose Childrens is null throws at Any().
        /// </summary>
        internal static CloudApi_GetAllProjectsGroup ToRpc(this Group g)
        {
            if (g == null)
            {
                throw new ArgumentNullException(nameof(g));
            }

            var q = new Stack<(Group, CloudApi_GetAllProjectsGroup)>();

            var result     = new CloudApi_GetAllProjectsGroup();

            q.Push((g, result));

            while (q.Any())
            {
                var (_g, _rpcG)  = q.Pop();

                if (_g.Childrens.Any())
                {
                    _g.Childrens.ForEach(i => 
                                          {
                                              var _h = new CloudApi_GetAllProjectsGroup();
                                              _rpcG.Childrens.Add(_h);
                                              q.Push((i, _h));
                                          }).Count();
                }

                _rpcG.Id            = _g.Id;
                _rpcG.Title         = _g.Title;
                _rpcG.ProjectId     = _g.ProjectId;
                _rpcG.ProjectName   = _g.ProjectName;
            }

            return result;
        }
    }
}
