-- The AdcEntities database (MariaDB): chats and their messages, read markers, member photos.
CREATE DATABASE IF NOT EXISTS adc CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
USE adc;

CREATE TABLE IF NOT EXISTS tblChats (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  enc_educacao_id INT NULL,
  fisio_id INT NULL,
  date_created DATETIME NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS tblChatsMensagens (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  mensagem LONGTEXT NULL,
  enc_educacao_from_member_id INT NULL,
  fisio_to_id INT NULL,
  fisio_from_id INT NULL,
  enc_educacao_to_member_id INT NULL,
  date_created DATETIME NULL,
  chatId INT NULL,
  CONSTRAINT FK_tblChatsMensagens_tblChats FOREIGN KEY (chatId) REFERENCES tblChats (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS tblMensagensControlo (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  memberId INT NULL,
  mensagemId INT NULL,
  date_created DATETIME NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS tblNotificacoesControl (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  notificacaoId INT NULL,
  memberId INT NULL,
  date_created DATETIME NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS tblNotificacoesLidas (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  notificacaoId INT NULL,
  memberId INT NULL,
  createdDate DATETIME NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS tblUsersFoto (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  umbracoMemberId INT NULL,
  foto LONGBLOB NULL,
  dateCrated DATETIME NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
