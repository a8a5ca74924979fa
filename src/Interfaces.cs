/*
 * Declares two enums: LocalizationType with implicit values, and ErrCode with explicit numeric
 * codes stepping by ten from None = 0 up to 180, each carrying a Description attribute with
 * Russian text.
 */
using System.ComponentModel;

namespace SupportLib
{
	/// <summary>
	/// Values are implicit (None 0, Ru 1, En 2, Cn 3), so a default field reads as None, and
	/// inserting a member shifts every value after it.
	/// </summary>
	public enum LocalizationType
	{
		None,
		Ru,
		En,
		Cn
	}

	/// <summary>
	/// The numbers are written out, so adding or reordering members leaves existing codes
	/// unchanged.
	/// </summary>
	public enum ErrCode
	{
		[Description("Успех")]
		None = 0,
		[Description("Неизвестная ошибка")]
		UnknownError = 10,
		[Description("Внутренняя ошибка сервера")]
		InternalServiceError = 20,
		[Description("Ошибка запроса к серверу")]
		ErrorRequest = 30,
		[Description("Неверный формат ответа")]
		ErrorResponseFormat = 40,
		[Description("Не указан адрес электронной почты")]
		NoSuchEmail = 50,
		[Description("Неверное имя пользователя или пароль")]
		NoSuchUser = 60,
		[Description("Устанавливаемый продукт не куплен")]
		NoSuchProduct = 70,
		[Description("Установка на виртуальные машины запрещена")]
		ThisHardwareIsVirtualPc = 80,
		[Description("Невозможно удалить оборудование")]
		CanNotDeleteHardware = 90,
		[Description("Не удалось получить информацию об оборудовании")]
		GetHardwareError = 100,
		[Description("Нет возможности активировать текущее оборудование")]
		CannotActivateThisHardware = 110,
		[Description("Срок использования демо-версии истек")]
		DemoExpired = 120,
		[Description("Такой пользователь уже существует")]
		UserAlreadyExists = 130,
		[Description("NoSuchHardwareForThisSale (Для данной продажи отсутствует оборудование. Необходима переустановка.)")]
		NoSuchHardwareForThisSale = 140,
		[Description("Не удалось получить корректные сведения об оборудовании")]
		InvalidHardwareFile = 150,
		[Description("Для добавления нового оборудования необходимо добавить текущий IP в список доверенных в личном кабинете")]
		UntrustedIp = 160,
		[Description("Ваш IP находится в чёрном списке, попробуйте авторизоваться в личном кабинете вручную")]
		BlockedIp = 170,
		[Description("Нет соединения с сервером авторизации. Проверьте настройки подключения")]
		NoServerConnection = 180
	}
}
