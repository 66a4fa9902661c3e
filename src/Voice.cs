namespace VoiceMaster
{
}
