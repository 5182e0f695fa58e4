/*
 * Defines the four outcomes a device change can report, ending in Removed.
 */
using Microsoft.Win32.SafeHandles;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Driver.Native;

namespace ObdaRix.Infrastructure.Driver;

enum DeviceChange { Failed, RemovalQueried, RemovalFailed, Removed }
