/*
 * Wires the community services into the container, then readies activity streams once a service
 * provider exists. AddSocialFramework must run during registration. InitializeActivityStreams must
 * run afterwards on the built provider, because it resolves the logger, queue, dispatcher and
 * handler from it. The queue is started before the default handler is registered, and each step is
 * logged.
 */
using EPiServer.Social.ActivityStreams;
using EPiServer.Social.ActivityStreams.Core;
using EPiServer.Social.Comments;
using EPiServer.Social.Common;
using EPiServer.Social.Groups;
using EPiServer.Social.Moderation;
using EPiServer.Social.Ratings;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;

namespace EPiServer.Social.Framework
{
    /// <summary>
    /// This class defines extension methods for registering services.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Add Social Framework services.
        /// </summary>
        /// <param name="services">The IoC container.</param>
        /// <returns>The IoC container with Social Framework services added.</returns>
        public static IServiceCollection AddSocialFramework(this IServiceCollection services)
        {
            // Each Add call's result feeds the next, and the final result is returned so further
            // registrations can be chained.
            return services.AddComments().AddRatings().AddGroups().AddModeration().AddActivityStreams();
        }

        /// <summary>
        /// Initializes the activity streams service queue and default activity handler.
        /// </summary>
        /// <param name="serviceProvider">The IoC container.</param>
        public static void InitializeActivityStreams(this IServiceProvider serviceProvider)
        {
            // GetRequiredService throws InvalidOperationException when no logger is registered, so
            // initialization fails before anything starts.
            var logger = serviceProvider.GetRequiredService<ISocialLogger>();
            serviceProvider.StartActivityStreamsQueue(logger);
            serviceProvider.RegisterDefaultActivityHandler(logger);
        }

        private static void RegisterDefaultActivityHandler(this IServiceProvider serviceProvider, ISocialLogger logger)
        {
            var activityHandler = serviceProvider.GetRequiredService<IActivityHandler<object>>();
            // The handler is resolved for object, the widest activity type, and handed to the
            // dispatcher.
            serviceProvider.GetRequiredService<IActivityDispatcher>().Register(activityHandler);

            logger.Information("Registered the default activity handler.");
        }

        private static void StartActivityStreamsQueue(this IServiceProvider serviceProvider, ISocialLogger logger)
        {
            // CancellationToken.None means nothing passed here can later stop the queue.
            serviceProvider.GetRequiredService<IActivityQueue>().Start(CancellationToken.None);

            logger.Information("Initialized activity streams service queue");
        }
    }
}
