#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace DokMan {

  /// <summary>
  /// This class is static and has no instance state, so Descriptor is its only way in. The first
  /// touch of any static member triggers the static constructor below, so callers never need an
  /// explicit initialization call before they read the descriptor.
  /// </summary>
  public static class DokManReflection {

    #region Descriptor
    /// <summary>
    /// Returns the cached descriptor and does no work of its own. The runtime runs the static
    /// constructor before this getter executes, so the value is already built when it is read. If
    /// that constructor throws, for example on bad Base64 or on a descriptor that does not match
    /// the type table, this access fails with a TypeInitializationException. Every later access to
    /// this class in the same process fails the same way, and the member does not simply return
    /// null.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Backing store for Descriptor, assigned in exactly one place, the static constructor. The
    /// runtime runs a static constructor at most once per type and blocks other threads until it
    /// finishes. Concurrent first readers therefore all see the same fully built instance without
    /// any locking here.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Works in two steps whose order matters: it first produces the descriptor bytes, then builds
    /// the FileDescriptor from them. An empty dependency array goes to FromGeneratedCode, so every
    /// message type that a field refers to must be defined within these same bytes. A field whose
    /// type lives in another descriptor file would fail to resolve while the descriptor is being
    /// built.
    /// </summary>
    static DokManReflection() {
      // The string pieces are joined in the order they are written and then decoded as one Base64
      // text, so the pieces must stay in sequence and unchanged. Splitting a piece at a different
      // point is harmless, because only the joined text must form valid Base64, with a total
      // length that is a multiple of four. Inserting, dropping or reordering characters either
      // makes Convert.FromBase64String throw a FormatException or yields bytes that no longer
      // parse as a descriptor. The decoded array exists only as input to the next statement.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CgxEb2tNYW4ucHJvdG8SBkRva01hbiIsCg5adXNhdHpBdHRyaWJ1dBIMCgRO",
            "YW1lGAEgASgJEgwKBFdlcnQYAiABKAkiIQoObUxpc3RNYW5kYW50ZW4SDwoH",
            "Q29uSW5mbxgBIAEoCSJCCg5tQ3JlYXRlTWFuZGFudBIPCgdDb25JbmZvGAEg",
            "ASgJEg0KBUxvZ2luGAIgASgJEhAKCFBhc3N3b3JkGAMgASgJIlgKD21DaGFu",
            "Z2VQYXNzd29yZBIPCgdDb25JbmZvGAEgASgJEg0KBUxvZ2luGAIgASgJEhAK",
            "CFBhc3N3b3JkGAMgASgJEhMKC05ld1Bhc3N3b3JkGAQgASgJIlEKC21DcmVh",
            "dGVVc2VyEg0KBXRva2VuGAEgASgJEg0KBWxvZ2luGAIgASgJEhMKC05hbWVW",
            "b3JuYW1lGAMgASgJEg8KB0lzQWRtaW4YBCABKAgiOQoHbUdldFRvaxINCgV0",
            "b2tlbhgBIAEoCRINCgVsb2dpbhgCIAEoCRIQCghyZWNyZWF0ZRgDIAEoCCIX",
            "CgZtVG9rZW4SDQoFdG9rZW4YASABKAkiPQoKbUF0dHJpYnV0ZRINCgV0b2tl",
            "bhgBIAEoCRIPCgdEaXJBdHRyGAIgAygJEg8KB0Rva0F0dHIYAyADKAkiJwoH",
            "bVN0cmluZxINCgV0b2tlbhgBIAEoCRINCgVkYXRlbhgCIAEoCSIgCgNtSWQS",
            "DQoFdG9rZW4YASABKAkSCgoCaWQYAiABKAkiMwoJbUlkU3RyaW5nEg0KBXRv",
            "a2VuGAEgASgJEgoKAmlkGAIgASgJEgsKA3N0chgDIAEoCSIkCghyTmFtZWRJ",
            "RBIMCgROYW1lGAEgASgJEgoKAmlkGAIgASgJIhUKBXJOYW1lEgwKBE5hbWUY",
            "ASABKAkiFwoGckNvdW50Eg0KBUNvdW50GAEgASgFIiIKB3JTdGF0dXMSCgoC",
            "b2sYASABKAgSCwoDbXNnGAIgASgJIoQCCgRyRG9rEgoKAmlkGAEgASgJEg0K",
            "BVRpdGVsGAIgASgJEg0KBUF1dG9yGAMgASgJEgsKA1R5cBgEIAEoCRISCgpE",
            "YXRlaURhdHVtGAUgASgJEhQKDENyZWF0b3JMb2dpbhgGIAEoCRITCgtDcmVh",
            "dG9yTmFtZRgHIAEoCRISCgpFcnN0ZWxsdW5nGAggASgJEhEKCUthdGVnb3Jp",
            "ZRgJIAEoCRINCgVMYWJlbBgKIAEoCRIRCglEYXRlaU5hbWUYCyABKAkSEgoK",
            "UmVmZXJlbnplbhgMIAMoCRIpCglBdHRyaWJ1dGUYDSADKAsyFi5Eb2tNYW4u",
            "WnVzYXR6QXR0cmlidXQiFgoGckJ5dGVzEgwKBGRhdGEYAiABKAwiOgoIbVNl",
            "dFBhc3MSDQoFdG9rZW4YASABKAkSDQoFbG9naW4YAiABKAkSEAoIUGFzc3dv",
            "cmQYAyABKAkiOgoJbVNldEFkbWluEg0KBXRva2VuGAEgASgJEg0KBWxvZ2lu",
            "GAIgASgJEg8KB2lzQWRtaW4YAyABKAgikwIKCm1Eb2NDcmVhdGUSDQoFdG9r",
            "ZW4YASABKAkSDgoGZGlyX2lkGAIgASgJEg0KBXRpdGVsGAMgASgJEg0KBWF1",
            "dG9yGAQgASgJEhIKCmRhdGVpZGF0dW0YBSABKAkSDgoGZG9rdHlwGAYgASgJ",
            "EgwKBGRhdGEYByABKAwSEAoIcnVlY2tkYXQYCCABKAgSEQoJa2F0ZWdvcmll",
            "GAkgASgJEg0KBUxhYmVsGAogASgJEhEKCWRhdGVpbmFtZRgLIAEoCRISCgpy",
            "ZWZlcmVuemVuGAwgAygJEikKCUF0dHJpYnV0ZRgNIAMoCzIWLkRva01hbi5a",
            "dXNhdHpBdHRyaWJ1dBIQCghkYXRhQkxPQhgOIAEoCSKCAgoLbURvY1ZlcnNp",
            "b24SDQoFdG9rZW4YASABKAkSDgoGZG9jX2lkGAIgASgJEg0KBXRpdGVsGAMg",
            "ASgJEg0KBWF1dG9yGAQgASgJEhIKCmRhdGVpZGF0dW0YBSABKAkSDgoGZG9r",
            "dHlwGAYgASgJEgwKBGRhdGEYByABKAwSEQoJa2F0ZWdvcmllGAggASgJEg0K",
            "BWxhYmVsGAkgASgJEhEKCWRhdGVpbmFtZRgKIAEoCRISCgpyZWZlcmVuemVu",
            "GAwgAygJEikKCUF0dHJpYnV0ZRgNIAMoCzIWLkRva01hbi5adXNhdHpBdHRy",
            "aWJ1dBIQCghkYXRhQkxPQhgOIAEoCSJBCgxtRG9rUmVmZXJlbnoSDQoFdG9r",
            "ZW4YASABKAkSDgoGZG9jX2lkGAIgASgJEhIKCnJlZmVyZW56ZW4YAyADKAki",
            "TwoIbURva0F0dHISDQoFdG9rZW4YASABKAkSDgoGZG9jX2lkGAIgASgJEiQK",
            "BGF0dHIYAyADKAsyFi5Eb2tNYW4uWnVzYXR6QXR0cmlidXQiTwoIbURpckF0",
            "dHISDQoFdG9rZW4YASABKAkSDgoGZGlyX2lkGAIgASgJEiQKBGF0dHIYAyAD",
            "KAsyFi5Eb2tNYW4uWnVzYXR6QXR0cmlidXQihAEKBm1TdWNoZRINCgV0b2tl",
            "bhgBIAEoCRIRCglSZWZlcmVuejEYAiADKAkSEQoJUmVmZXJlbnoyGAMgAygJ",
            "EhAKCERhdHVtVm9uGAQgASgJEhAKCERhdHVtQmlzGAUgASgJEhIKCkthdGVn",
            "aW9yaWUYBiABKAkSDQoFVGl0ZWwYByABKAkiSQoGbUxvZ0luEg8KB2Nvbklu",
            "Zm8YASABKAkSDAoETmFtZRgCIAEoCRIQCghQYXNzd29yZBgDIAEoCRIOCgZM",
            "aXplbnoYBCABKAkiMgoGclRva2VuEgoKAm9rGAEgASgIEg0KBXRva2VuGAIg",
            "ASgJEg0KBWxvZ2luGAMgASgJIhgKB21Mb2dPdXQSDQoFdG9rZW4YASABKAki",
            "OAoHbUdldERpchINCgV0b2tlbhgBIAEoCRIOCgZwYXJlbnQYAiABKAkSDgoG",
            "aWROYW1lGAMgASgJIm4KCG1EaXJJbmZvEg0KBXRva2VuGAEgASgJEgoKAmlk",
            "GAIgASgJEg4KBklETmFtZRgDIAEoCRIMCgROYW1lGAQgASgJEikKCUF0dHJp",
            "YnV0ZRgFIAMoCzIWLkRva01hbi5adXNhdHpBdHRyaWJ1dCJfCghyRGlySW5m",
            "bxIKCgJpZBgBIAEoCRIOCgZJRE5hbWUYAiABKAkSDAoETmFtZRgDIAEoCRIp",
            "CglBdHRyaWJ1dGUYBCADKAsyFi5Eb2tNYW4uWnVzYXR6QXR0cmlidXQiTAoK",
            "bUFkZFBhcmVudBINCgV0b2tlbhgBIAEoCRIOCgZkaXJfaWQYAiABKAkSEQoJ",
            "cGFyZW50X2lkGAMgASgJEgwKBE5hbWUYBCABKAkiQQoNbVJlbW92ZVBhcmVu",
            "dBINCgV0b2tlbhgBIAEoCRIOCgZkaXJfaWQYAiABKAkSEQoJcGFyZW50X2lk",
            "GAMgASgJIk4KDW1DaGFuZ2VQYXJlbnQSDQoFdG9rZW4YASABKAkSDgoGZGly",
            "X2lkGAIgASgJEg4KBm9sZF9pZBgDIAEoCRIOCgZuZXdfaWQYBCABKAkiLgoK",
            "ckdldEFjY2VzcxINCgVsZXNlbhgBIAEoCBIRCglzY2hyZWliZW4YAiABKAgi",
            "VwoKbVNldEFjY2VzcxINCgV0b2tlbhgBIAEoCRIKCgJpZBgCIAEoCRIMCgR1",
            "c2VyGAMgASgJEg0KBWxlc2VuGAQgASgIEhEKCXNjaHJlaWJlbhgFIAEoCCI1",
            "CgptR2V0QWNjZXNzEg0KBXRva2VuGAEgASgJEgoKAmlkGAIgASgJEgwKBHVz",
            "ZXIYAyABKAkyyBEKD0Rva3VtZW50U2VydmljZRInCgRQaW5nEg4uRG9rTWFu",
            "Lm1Ub2tlbhoPLkRva01hbi5yU3RhdHVzEicKBUxvZ0luEg4uRG9rTWFuLm1M",
            "b2dJbhoOLkRva01hbi5yVG9rZW4SKgoGTG9nT3V0Eg8uRG9rTWFuLm1Mb2dP",
            "dXQaDy5Eb2tNYW4uclN0YXR1cxI4Cg1DcmVhdGVNYW5kYW50EhYuRG9rTWFu",
            "Lm1DcmVhdGVNYW5kYW50Gg8uRG9rTWFuLnJTdGF0dXMSOgoOQ2hhbmdlUGFz",
            "c3dvcmQSFy5Eb2tNYW4ubUNoYW5nZVBhc3N3b3JkGg8uRG9rTWFuLnJTdGF0",
            "dXMSOAoNTGlzdE1hbmRhbnRlbhIWLkRva01hbi5tTGlzdE1hbmRhbnRlbhoN",
            "LkRva01hbi5yTmFtZTABEi0KCkJlZ2luVHJhbnMSDi5Eb2tNYW4ubVRva2Vu",
            "Gg8uRG9rTWFuLnJTdGF0dXMSKQoGQ29tbWl0Eg4uRG9rTWFuLm1Ub2tlbhoP",
            "LkRva01hbi5yU3RhdHVzEisKCFJvbGxiYWNrEg4uRG9rTWFuLm1Ub2tlbhoP",
            "LkRva01hbi5yU3RhdHVzEjcKEERlZmluZUF0dHJpYnV0ZXMSEi5Eb2tNYW4u",
            "bUF0dHJpYnV0ZRoPLkRva01hbi5yU3RhdHVzEisKCExpc3RVc2VyEg4uRG9r",
            "TWFuLm1Ub2tlbhoNLkRva01hbi5yTmFtZTABEjIKCkNyZWF0ZVVzZXISEy5E",
            "b2tNYW4ubUNyZWF0ZVVzZXIaDy5Eb2tNYW4uclN0YXR1cxIwCgtTZXRQYXNz",
            "d29yZBIQLkRva01hbi5tU2V0UGFzcxoPLkRva01hbi5yU3RhdHVzEisKCEdl",
            "dFRva2VuEg8uRG9rTWFuLm1HZXRUb2saDi5Eb2tNYW4uclRva2VuEiwKCERy",
            "b3BVc2VyEg8uRG9rTWFuLm1TdHJpbmcaDy5Eb2tNYW4uclN0YXR1cxIrCgdJ",
            "c0FkbWluEg8uRG9rTWFuLm1TdHJpbmcaDy5Eb2tNYW4uclN0YXR1cxIuCghT",
            "ZXRBZG1pbhIRLkRva01hbi5tU2V0QWRtaW4aDy5Eb2tNYW4uclN0YXR1cxIq",
            "CgdHZXREaXJzEgsuRG9rTWFuLm1JZBoQLkRva01hbi5yRGlySW5mbzABEiYK",
            "B0dldERvY3MSCy5Eb2tNYW4ubUlkGgwuRG9rTWFuLnJEb2swARIvCglDcmVh",
            "dGVEaXISEC5Eb2tNYW4ubURpckluZm8aEC5Eb2tNYW4uck5hbWVkSUQSLwoJ",
            "VXBkYXRlRGlyEhAuRG9rTWFuLm1EaXJJbmZvGhAuRG9rTWFuLnJOYW1lZElE",
            "EjAKCkFkZERpckF0dHISEC5Eb2tNYW4ubURpckF0dHIaEC5Eb2tNYW4uck5h",
            "bWVkSUQSKwoKR2V0RGlySW5mbxILLkRva01hbi5tSWQaEC5Eb2tNYW4uckRp",
            "ckluZm8SKwoGR2V0RGlyEg8uRG9rTWFuLm1HZXREaXIaEC5Eb2tNYW4uckRp",
            "ckluZm8SMAoJQWRkUGFyZW50EhIuRG9rTWFuLm1BZGRQYXJlbnQaDy5Eb2tN",
            "YW4uclN0YXR1cxI2CgxSZW1vdmVQYXJlbnQSFS5Eb2tNYW4ubVJlbW92ZVBh",
            "cmVudBoPLkRva01hbi5yU3RhdHVzEjYKDENoYW5nZVBhcmVudBIVLkRva01h",
            "bi5tQ2hhbmdlUGFyZW50Gg8uRG9rTWFuLnJTdGF0dXMSLQoKR2V0UGFyZW50",
            "cxILLkRva01hbi5tSWQaEC5Eb2tNYW4uck5hbWVkSUQwARIzCglHZXRBY2Nl",
            "c3MSEi5Eb2tNYW4ubUdldEFjY2VzcxoSLkRva01hbi5yR2V0QWNjZXNzEjAK",
            "CVNldEFjY2VzcxISLkRva01hbi5tU2V0QWNjZXNzGg8uRG9rTWFuLnJTdGF0",
            "dXMSKQoJUmVtb3ZlRGlyEgsuRG9rTWFuLm1JZBoPLkRva01hbi5yU3RhdHVz",
            "EiwKDENhblJlbW92ZURpchILLkRva01hbi5tSWQaDy5Eb2tNYW4uclN0YXR1",
            "cxIsCglTdG9yZUJMT0ISDi5Eb2tNYW4uckJ5dGVzGg0uRG9rTWFuLnJOYW1l",
            "KAESMQoJQ3JlYXRlRG9jEhIuRG9rTWFuLm1Eb2NDcmVhdGUaEC5Eb2tNYW4u",
            "ck5hbWVkSUQSNgoNQ3JlYXRlVmVyc2lvbhITLkRva01hbi5tRG9jVmVyc2lv",
            "bhoQLkRva01hbi5yTmFtZWRJRBInCgpHZXREb2NJbmZvEgsuRG9rTWFuLm1J",
            "ZBoMLkRva01hbi5yRG9rEikKCkdldERvY0RhdGESCy5Eb2tNYW4ubUlkGg4u",
            "RG9rTWFuLnJCeXRlcxIsCgtHZXREb2NEYXRhUxILLkRva01hbi5tSWQaDi5E",
            "b2tNYW4uckJ5dGVzMAESLAoNR2V0Vm9yZ2FlbmdlchILLkRva01hbi5tSWQa",
            "DC5Eb2tNYW4uckRvazABEikKCVJlbW92ZURvYxILLkRva01hbi5tSWQaDy5E",
            "b2tNYW4uclN0YXR1cxIsCgxDYW5SZW1vdmVEb2MSCy5Eb2tNYW4ubUlkGg8u",
            "RG9rTWFuLnJTdGF0dXMSNwoOQWRkRG9jUmVmZXJlbnoSFC5Eb2tNYW4ubURv",
            "a1JlZmVyZW56Gg8uRG9rTWFuLnJTdGF0dXMSOgoRUmVtb3ZlRG9jUmVmZXJl",
            "bnoSFC5Eb2tNYW4ubURva1JlZmVyZW56Gg8uRG9rTWFuLnJTdGF0dXMSLwoK",
            "QWRkRG9jQXR0chIQLkRva01hbi5tRG9rQXR0choPLkRva01hbi5yU3RhdHVz",
            "Ei8KDUZpbmREb2t1bWVudGUSDi5Eb2tNYW4ubVN1Y2hlGgwuRG9rTWFuLnJE",
            "b2swARIwCg5Db3VudERva3VtZW50ZRIOLkRva01hbi5tU3VjaGUaDi5Eb2tN",
            "YW4uckNvdW50YgZwcm90bzM="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.ZusatzAttribut), global::DokMan.ZusatzAttribut.Parser, new[]{ "Name", "Wert" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mListMandanten), global::DokMan.mListMandanten.Parser, new[]{ "ConInfo" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mCreateMandant), global::DokMan.mCreateMandant.Parser, new[]{ "ConInfo", "Login", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mChangePassword), global::DokMan.mChangePassword.Parser, new[]{ "ConInfo", "Login", "Password", "NewPassword" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mCreateUser), global::DokMan.mCreateUser.Parser, new[]{ "Token", "Login", "NameVorname", "IsAdmin" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mGetTok), global::DokMan.mGetTok.Parser, new[]{ "Token", "Login", "Recreate" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mToken), global::DokMan.mToken.Parser, new[]{ "Token" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mAttribute), global::DokMan.mAttribute.Parser, new[]{ "Token", "DirAttr", "DokAttr" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mString), global::DokMan.mString.Parser, new[]{ "Token", "Daten" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mId), global::DokMan.mId.Parser, new[]{ "Token", "Id" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mIdString), global::DokMan.mIdString.Parser, new[]{ "Token", "Id", "Str" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.rNamedID), global::DokMan.rNamedID.Parser, new[]{ "Name", "Id" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.rName), global::DokMan.rName.Parser, new[]{ "Name" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.rCount), global::DokMan.rCount.Parser, new[]{ "Count" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.rStatus), global::DokMan.rStatus.Parser, new[]{ "Ok", "Msg" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.rDok), global::DokMan.rDok.Parser, new[]{ "Id", "Titel", "Autor", "Typ", "DateiDatum", "CreatorLogin", "CreatorName", "Erstellung", "Kategorie", "Label", "DateiName", "Referenzen", "Attribute" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.rBytes), global::DokMan.rBytes.Parser, new[]{ "Data" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mSetPass), global::DokMan.mSetPass.Parser, new[]{ "Token", "Login", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mSetAdmin), global::DokMan.mSetAdmin.Parser, new[]{ "Token", "Login", "IsAdmin" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mDocCreate), global::DokMan.mDocCreate.Parser, new[]{ "Token", "DirId", "Titel", "Autor", "Dateidatum", "Doktyp", "Data", "Rueckdat", "Kategorie", "Label", "Dateiname", "Referenzen", "Attribute", "DataBLOB" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mDocVersion), global::DokMan.mDocVersion.Parser, new[]{ "Token", "DocId", "Titel", "Autor", "Dateidatum", "Doktyp", "Data", "Kategorie", "Label", "Dateiname", "Referenzen", "Attribute", "DataBLOB" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mDokReferenz), global::DokMan.mDokReferenz.Parser, new[]{ "Token", "DocId", "Referenzen" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mDokAttr), global::DokMan.mDokAttr.Parser, new[]{ "Token", "DocId", "Attr" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mDirAttr), global::DokMan.mDirAttr.Parser, new[]{ "Token", "DirId", "Attr" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mSuche), global::DokMan.mSuche.Parser, new[]{ "Token", "Referenz1", "Referenz2", "DatumVon", "DatumBis", "Kategiorie", "Titel" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mLogIn), global::DokMan.mLogIn.Parser, new[]{ "ConInfo", "Name", "Password", "Lizenz" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.rToken), global::DokMan.rToken.Parser, new[]{ "Ok", "Token", "Login" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mLogOut), global::DokMan.mLogOut.Parser, new[]{ "Token" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mGetDir), global::DokMan.mGetDir.Parser, new[]{ "Token", "Parent", "IdName" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mDirInfo), global::DokMan.mDirInfo.Parser, new[]{ "Token", "Id", "IDName", "Name", "Attribute" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.rDirInfo), global::DokMan.rDirInfo.Parser, new[]{ "Id", "IDName", "Name", "Attribute" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mAddParent), global::DokMan.mAddParent.Parser, new[]{ "Token", "DirId", "ParentId", "Name" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mRemoveParent), global::DokMan.mRemoveParent.Parser, new[]{ "Token", "DirId", "ParentId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mChangeParent), global::DokMan.mChangeParent.Parser, new[]{ "Token", "DirId", "OldId", "NewId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.rGetAccess), global::DokMan.rGetAccess.Parser, new[]{ "Lesen", "Schreiben" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mSetAccess), global::DokMan.mSetAccess.Parser, new[]{ "Token", "Id", "User", "Lesen", "Schreiben" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::DokMan.mGetAccess), global::DokMan.mGetAccess.Parser, new[]{ "Token", "Id", "User" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#pragma warning restore 1591, 0612, 3021
#endregion Designer generated code
