// Stand-ins for Unity Gaming Services: Core, Authentication (anonymous sign-in succeeds), Relay (a
// game server, kept in memory here) and Vivox voice chat (its state kept, no audio). Every task
// completes at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();
        public Task SignInAnonymouslyAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Relay.Models
{
    public class RelayServer
    {
        public string IpV4;
        public int Port;
    }

    public class Allocation
    {
        public Guid AllocationId;
        public RelayServer RelayServer;
        public byte[] AllocationIdBytes, Key, ConnectionData;
    }

    public class JoinAllocation : Allocation
    {
        public byte[] HostConnectionData;
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    /// <summary>Allocations on a relay at this machine's address, each host's found by its 6-character join code.</summary>
    public class RelayService
    {
        public static RelayService Instance { get; internal set; } = new RelayService();
        readonly Dictionary<Guid, Allocation> allocations = new Dictionary<Guid, Allocation>();
        readonly Dictionary<string, Allocation> byJoinCode = new Dictionary<string, Allocation>();
        readonly Random random = new Random();

        /// <summary>
        /// maxConnections and region are ignored here; the Relay service caps an allocation at
        /// maxConnections and places it in the given region, or picks one when none is given.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null)
        {
            var allocation = New<Allocation>();
            allocations[allocation.AllocationId] = allocation;
            return Task.FromResult(allocation);
        }

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var code = new string(Enumerable.Range(0, 6).Select(_ => letters[random.Next(letters.Length)]).ToArray());
            byJoinCode[code] = allocations[allocationId];
            return Task.FromResult(code);
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            if (!byJoinCode.TryGetValue(joinCode, out var host))
                throw new RelayServiceException($"Join code '{joinCode}' not found.");
            var allocation = New<JoinAllocation>();
            allocation.HostConnectionData = host.ConnectionData;
            return Task.FromResult(allocation);
        }

        T New<T>() where T : Allocation, new()
        {
            var id = Guid.NewGuid();
            var bytes = new byte[16];
            random.NextBytes(bytes);
            // Every allocation gets the loopback address and port 7777, where the Relay service
            // returns the address of the relay server it chose.
            return new T
            {
                AllocationId = id,
                AllocationIdBytes = id.ToByteArray(),
                RelayServer = new RelayServer { IpV4 = "127.0.0.1", Port = 7777 },
                Key = bytes,
                ConnectionData = bytes.Take(8).ToArray()
            };
        }
    }
}

namespace Unity.Services.Vivox
{
    public class VivoxInputDevice { public string DeviceName { get; internal set; } }
    public class VivoxOutputDevice { public string DeviceName { get; internal set; } }
    public class LoginOptions { public string DisplayName; }
    public enum ChatCapability { TextOnly, AudioOnly, TextAndAudio }
    public enum AudioFadeModel { None, InverseByDistance, LinearByDistance, ExponentialByDistance }

    public class Channel3DProperties
    {
        /// <summary>
        /// All four arguments are dropped, where the Vivox SDK keeps them as the channel's audible
        /// and conversational distances and its fade.
        /// </summary>
        public Channel3DProperties(int audibleDistance, int conversationalDistance, float audioFadeIntensityByDistance, AudioFadeModel audioFadeModel) { }
    }

    /// <summary>Two input and two output devices; login, the channels joined, the active devices and the last position sent are kept.</summary>
    public class VivoxService
    {
        public static VivoxService Instance { get; internal set; } = new VivoxService();
        public IReadOnlyList<VivoxInputDevice> AvailableInputDevices { get; } =
            new[] { new VivoxInputDevice { DeviceName = "Microphone 1" }, new VivoxInputDevice { DeviceName = "Microphone 2" } };
        public IReadOnlyList<VivoxOutputDevice> AvailableOutputDevices { get; } =
            new[] { new VivoxOutputDevice { DeviceName = "Speakers 1" }, new VivoxOutputDevice { DeviceName = "Speakers 2" } };
        public bool IsLoggedIn { get; private set; }
        public List<string> ActiveChannels { get; } = new List<string>();
        public VivoxInputDevice ActiveInputDevice { get; private set; }
        public VivoxOutputDevice ActiveOutputDevice { get; private set; }
        /// <summary>Stand-in only: the position last sent with Set3DPosition.</summary>
        public Vector3? LastPosition { get; private set; }

        public Task InitializeAsync() => Task.CompletedTask;
        public Task LoginAsync(LoginOptions options = null)
        {
            IsLoggedIn = true;
            return Task.CompletedTask;
        }
        public Task LogoutAsync()
        {
            IsLoggedIn = false;
            ActiveChannels.Clear();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Only the name is recorded; the capability and positional properties, which shape the
        /// channel in Vivox, are ignored.
        /// </summary>
        public Task JoinPositionalChannelAsync(string channelName, ChatCapability chatCapability, Channel3DProperties positionalChannelProperties)
        {
            ActiveChannels.Add(channelName);
            return Task.CompletedTask;
        }
        public Task SetActiveInputDeviceAsync(VivoxInputDevice device)
        {
            ActiveInputDevice = device;
            return Task.CompletedTask;
        }
        public Task SetActiveOutputDeviceAsync(VivoxOutputDevice device)
        {
            ActiveOutputDevice = device;
            return Task.CompletedTask;
        }
        /// <summary>
        /// channelName and allowPanning are ignored; Vivox sends the position to that one channel.
        /// </summary>
        public void Set3DPosition(GameObject participantObject, string channelName, bool allowPanning = true) =>
            LastPosition = participantObject.transform.position;
    }
}

namespace Unity.Services.Vivox.AudioTaps
{
    /// <summary>The namespace exists for a using; nothing here is called.</summary>
    internal static class AudioTapsNamespace { }
}
