/*
 * Declares three enums that WCF data-contract serialization carries as values: an in/out mode, a
 * verification-method combination and an operation outcome. Each member is marked EnumMember, so
 * the member's name is what goes on the wire.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Minolin.Face.Socket
{
  /// <summary>
  /// All three enums share this XML namespace, so changing it changes the contract for every
  /// message carrying them.
  /// </summary>
  [DataContract(Namespace = "http://www.devicevendor.example/faceservice/definition")]
  public enum InOutMode
  {
      [EnumMember]
      Enter,
      [EnumMember]
      Exit,
      [EnumMember]
      Vacation,
      [EnumMember]
      Mission,
      [EnumMember]
      Service,
      [EnumMember]
      Normal,
  };

  [DataContract(Namespace = "http://www.devicevendor.example/faceservice/definition")]
  public enum VerifyMode
  {
      /// <summary>
      /// Members have no explicit values, so they number from zero in declaration order; for
      /// example, Face is 15. Inserting a member shifts every later number.
      /// </summary>
      [EnumMember]
      FingerprintOrPasswordOrCard,
      [EnumMember]
      Fingerprint,
      [EnumMember]
      Pin,
      [EnumMember]
      Password,
      [EnumMember]
      Card,
      [EnumMember]
      FingerprintAndCard,
      [EnumMember]
      FingerprintOrPassword,
      [EnumMember]
      FingerprintOrCard,
      [EnumMember]
      PasswordOrCard,
      [EnumMember]
      PinAndFingerprint,
      [EnumMember]
      FingerprintAndPassword,
      [EnumMember]
      PasswordAndCard,
      [EnumMember]
      FingerprintAndPasswordAndCard,
      [EnumMember]
      PinAndFingerprintAndPassword,
      [EnumMember]
      FingerprintAndCardOrPin,
      [EnumMember]
      Face,
      [EnumMember]
      FaceAndFingerprint,
      [EnumMember]
      FaceAndPassword,
      [EnumMember]
      FaceAndCard,
      [EnumMember]
      FaceAndFingerprintAndCard,
      [EnumMember]
      FaceAndFingerprintAndPassword,
  }
  [DataContract(Namespace = "http://www.devicevendor.example/faceservice/definition")]
  public enum OperationResult
  {
      [EnumMember]
      NotConnected,
      [EnumMember]
      TimeOut,
      [EnumMember]
      Success,
      [EnumMember]
      NoHandler,
      [EnumMember]
      Error
  }
}
