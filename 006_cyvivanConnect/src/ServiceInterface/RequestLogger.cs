namespace cyvivan.Connect.ServiceInterface
{
}
