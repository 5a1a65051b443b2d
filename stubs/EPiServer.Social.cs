/*
 * Stand-in for the social packages.
 */
using EPiServer.Social.ActivityStreams;
using EPiServer.Social.ActivityStreams.Core;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace EPiServer.Social.Comments
{
    /// <summary>
    /// Registers four empty service classes as singletons, plus an in-memory activity pipeline:
    /// once Start runs, a background task takes queued objects and passes each to every handler
    /// registered with the dispatcher, and the default handler writes each one to ISocialLogger.
    /// </summary>
    public class CommentService;
}

namespace EPiServer.Social.Ratings
{
    public class RatingService;
}

namespace EPiServer.Social.Groups
{
    public class GroupService;
}

namespace EPiServer.Social.Moderation
{
    public class WorkflowService;
}

namespace EPiServer.Social.Common
{
    public interface ISocialLogger
    {
        void Information(string message);
    }

    public static class SocialServiceCollectionExtensions
    {
        public static IServiceCollection AddComments(this IServiceCollection services) => services.AddSingleton<Comments.CommentService>();

        public static IServiceCollection AddRatings(this IServiceCollection services) => services.AddSingleton<Ratings.RatingService>();

        public static IServiceCollection AddGroups(this IServiceCollection services) => services.AddSingleton<Groups.GroupService>();

        public static IServiceCollection AddModeration(this IServiceCollection services) => services.AddSingleton<Moderation.WorkflowService>();

        public static IServiceCollection AddActivityStreams(this IServiceCollection services) =>
            services.AddSingleton<IActivityDispatcher, ActivityDispatcher>().AddSingleton<IActivityQueue, ActivityQueue>()
                .AddSingleton<IActivityHandler<object>, DefaultActivityHandler>();
    }
}

namespace EPiServer.Social.ActivityStreams.Core
{
    public interface IActivityHandler<in TActivity>
    {
        void Handle(TActivity activity);
    }

    public interface IActivityDispatcher
    {
        void Register(IActivityHandler<object> handler);
        void Dispatch(object activity);
    }

    public interface IActivityQueue
    {
        void Enqueue(object activity);
        void Start(CancellationToken cancellationToken);
    }
}

namespace EPiServer.Social.ActivityStreams
{
    public class ActivityDispatcher : IActivityDispatcher
    {
        private System.Action<object> handlers = delegate { };

        public void Register(IActivityHandler<object> handler) => handlers += handler.Handle;

        public void Dispatch(object activity) => handlers(activity);
    }

    public class ActivityQueue(IActivityDispatcher dispatcher) : IActivityQueue
    {
        private readonly BlockingCollection<object> activities = new();

        public void Enqueue(object activity) => activities.Add(activity);

        public void Start(CancellationToken cancellationToken) => Task.Run(() =>
        {
            foreach (var activity in activities.GetConsumingEnumerable(cancellationToken))
            {
                dispatcher.Dispatch(activity);
            }
        });
    }

    public class DefaultActivityHandler(Common.ISocialLogger logger) : IActivityHandler<object>
    {
        public void Handle(object activity) => logger.Information($"Activity: {activity}");
    }
}
