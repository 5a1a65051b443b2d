/*
 * Tests for ServiceCollectionExtensions.
 */
using EPiServer.Social.ActivityStreams.Core;
using EPiServer.Social.Common;
using EPiServer.Social.Framework;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using Xunit;

/// <summary>
/// The test class is also the ISocialLogger it registers, so the tests can read back every logged
/// line in the order it was written.
/// </summary>
public class ServiceCollectionExtensionsTests : ISocialLogger
{
    private readonly BlockingCollection<string> messages = new();

    /// <summary>
    /// BlockingCollection lets the test wait for messages logged by the queue's background task.
    /// </summary>
    void ISocialLogger.Information(string message) => messages.Add(message);

    [Fact]
    public void AddSocialFrameworkChainsEachAddCall()
    {
        var services = new ServiceCollection().AddSingleton<ISocialLogger>(this);
        Assert.Same(services, services.AddSocialFramework());
        // AddSocialFramework must add seven registrations on top of the logger added just before
        // it.
        Assert.Equal(8, services.Count);
        var provider = services.BuildServiceProvider();
        // Resolving every registered service type checks that each one's dependencies are also
        // registered.
        Assert.All(services, service => provider.GetRequiredService(service.ServiceType));
    }

    [Fact]
    public void InitializeActivityStreamsLogsEachStepThenHandlesActivities()
    {
        var provider = new ServiceCollection().AddSingleton<ISocialLogger>(this).AddSocialFramework().BuildServiceProvider();
        provider.InitializeActivityStreams();
        provider.GetRequiredService<IActivityQueue>().Enqueue("posted");
        foreach (var expected in new[] { "Initialized activity streams service queue", "Registered the default activity handler.", "Activity: posted" })
        {
            // Waits up to five seconds for each message. On timeout the message is null and the
            // assertion fails, so the three lines must arrive in this order.
            messages.TryTake(out var message, 5000);
            Assert.Equal(expected, message);
        }
    }

    [Fact]
    public void InitializeActivityStreamsWithoutLoggerThrows()
    {
        // No ISocialLogger is registered here, so the test expects initialization to fail with
        // InvalidOperationException.
        Assert.Throws<System.InvalidOperationException>(new ServiceCollection().BuildServiceProvider().InitializeActivityStreams);
    }
}
