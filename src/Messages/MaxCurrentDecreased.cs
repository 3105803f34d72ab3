namespace torneTec.HostCoreServer.IOFunctionLibrary.SmartHilPowerSwitch.Messages
{
  using torneTec.Common.MessageHandler;

  /// <summary>
  /// VN21300: Average Current less than Max Current
  /// Warning: Average Current less than Max Current
  /// [("Average Current"), "%s", ("Average Current", "Maximum Current"), ("Averaging level (custom value)", "Average Current", "Maximum Current", "Dynamic Current"), ("%d")]
  /// Parameter 0 is the focused variant's maximum current though not its maximum averaging level.
  /// Parameter 1 is the common averaging level.
  /// Parameter 2 is the focused variant's current at its averaging level.
  /// Parameter 3 is the focused variant's maximum current at its maximum averaging level.
  /// Parameter 4 is the channel count.
  /// </summary>
  public class MaxCurrentDecreased : BaseMessage
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MaxCurrentDecreased"/> class.
    /// </summary>
    public MaxCurrentDecreased(double MaxCurrentPrecise,
      string AveragingLevelParameter,
      string AveragingLevelValuePrecise,
      string AveragingLevelValueDynamic,
      string ChannelCount)
      : base(Severity.Warning)
    {
      // The module name, the main and sub module numbers and the message code together identify
      // this message. Changing any of them gives it a different identity.
      ModuleName = "TypeAPowerSwitch";
      MainModuleNumber = 212;
      SubModuleNumber = 10;
      MessageCode = 1;
      // There is only an OK button, so the warning informs and offers no choice.
      DialogFormat = DialogFormat.OkOnly;
      // The AddParameter calls run in the same order as parameters 0 to 4 in the summary. If two
      // are swapped, the message shows the wrong values in its slots.
      AddParameter(MaxCurrentPrecise);
      AddParameter(AveragingLevelParameter);
      AddParameter(AveragingLevelValuePrecise);
      AddParameter(AveragingLevelValueDynamic);
      AddParameter(ChannelCount);
    }
  }
}
