/*
 * Holds a four-part version (major, minor, step, build) and packs it into one long, VersionValue,
 * which all equality, ordering and hashing go through. Two versions are equal exactly when their
 * packed values match. Factories build versions from integers, from a remote device's app version,
 * from a packed major/minor value or from a dotted string. Null, empty or negative input gives
 * 0.0.0.0. A static class holds named versions to compare against.
 */
using IntercomLib.Communication;

namespace BelbeVo.Components.Service {
  public readonly struct BeldeRixVersion {
    private BeldeRixVersion(int major, int minor, int step, int build) {
      Major = major;
      Minor = minor;
      Step = step;
      Build = build;
    }

    public int Major { get; }
    public int Minor { get; }
    public int Step { get; }
    public int Build { get; }

    public string ToMajorMinor() {
      return string.Format("{0}.{1}", Major, Minor);
    }

    public string ToMajorMinorStep() {
      return string.Format("{0}.{1}.{2}", Major, Minor, Step);
    }

    public string ToMajorMinorStepBuild() {
      // The build number is shown only when positive: 2.3.4 with build 5 gives "2.3.4.dev.5", and
      // with build 0 gives "2.3.4".
      return string.Format("{0}.{1}.{2}{3}", Major, Minor, Step, Build > 0 ? string.Format(".dev.{0}", Build) : string.Empty);
    }

    public long VersionValue {
      // Each part gets its own three-digit slot, so 1.10.2 build 7 packs to 1010002007. Minor,
      // step and build must stay below 1000 to keep the slots apart. Major is multiplied as a long
      // so the product does not overflow int.
      get { return ((Major * 1000000000L) + (Minor * 1000000) + (Step * 1000) + Build); }
    }

    public long MajorMinorVersionValue {
      get { return ((Major * 1000000000L) + (Minor * 1000000)); }
    }

    public long MajorMinorStepVersionValue {
      get { return ((Major * 1000000000L) + (Minor * 1000000) + (Step * 1000)); }
    }

    public static bool operator ==(BeldeRixVersion left, BeldeRixVersion right) {
      return left.VersionValue == right.VersionValue;
    }

    public static bool operator !=(BeldeRixVersion left, BeldeRixVersion right) {
      return left.VersionValue != right.VersionValue;
    }

    public static bool operator <(BeldeRixVersion left, BeldeRixVersion right) {
      return left.VersionValue < right.VersionValue;
    }

    public static bool operator >(BeldeRixVersion left, BeldeRixVersion right) {
      return left.VersionValue > right.VersionValue;
    }

    public static bool operator <=(BeldeRixVersion left, BeldeRixVersion right) {
      return left.VersionValue <= right.VersionValue;
    }

    public static bool operator >=(BeldeRixVersion left, BeldeRixVersion right) {
      return left.VersionValue >= right.VersionValue;
    }

    /// <summary>
    /// Agrees with operator == and GetHashCode; null or any non-version object gives false.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj is BeldeRixVersion other) {
        return VersionValue == other.VersionValue;
      }
      return false;
    }

    public override int GetHashCode() {
      return VersionValue.GetHashCode();
    }

    public static BeldeRixVersion Default() {
      return new BeldeRixVersion(0, 0, 0, 0);
    }

    public static BeldeRixVersion From(int major, int minor) {
      return new BeldeRixVersion(major, minor, 0, 0);
    }

    public static BeldeRixVersion From(int major, int minor, int step) {
      return new BeldeRixVersion(major, minor, step, 0);
    }

    public static BeldeRixVersion From(int major, int minor, int step, int build) {
      return new BeldeRixVersion(major, minor, step, build);
    }

    /// <summary>
    /// Only the app's major and minor numbers are read, so step and build are 0.
    /// </summary>
    public static BeldeRixVersion From(ConnectedRemoteDeviceInfo remoteDeviceInfo) {
      return From(remoteDeviceInfo.AppMajorVersion, remoteDeviceInfo.AppMinorVersion);
    }

    /// <summary>
    /// Reverses MajorMinorVersionValue, dropping any step or build digits: 1011000000 gives 1.11.
    /// </summary>
    public static BeldeRixVersion FromMajorMinorVersionValue(long versionValue) {
      if (versionValue < 0) {
        return Default();
      }
      return From((int)(versionValue / 1000000000), (int)((versionValue / 1000000) % 1000));
    }

    /// <summary>
    /// Reads at most three dotted parts and ignores any more. A part that does not parse becomes 0,
    /// so "2.x.5" gives 2.0.5 and build is always 0.
    /// </summary>
    public static BeldeRixVersion From(string version) {
      if (string.IsNullOrEmpty(version)) {
        return Default();
      }
      try {
        string[] parts = version.Split('.');
        int major = int.TryParse(parts[0], out int mj) ? mj : 0;
        int minor = (parts.Length > 1 && int.TryParse(parts[1], out int mn)) ? mn : 0;
        int step = (parts.Length > 2 && int.TryParse(parts[2], out int st)) ? st : 0;
        return From(major, minor, step);
      } catch (global::System.Exception) {
        return Default();
      }
    }
  }

  /// <summary>
  /// These are built with step and build 0, so they compare directly with versions from remote
  /// device info.
  /// </summary>
  public static class BeldeRixVersions {
    public static readonly BeldeRixVersion V1_7 = BeldeRixVersion.From(1, 7);
    public static readonly BeldeRixVersion V1_10 = BeldeRixVersion.From(1, 10);
    public static readonly BeldeRixVersion V1_11 = BeldeRixVersion.From(1, 11);
  }
}
